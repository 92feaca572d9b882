// Stand-in for System.Windows.Media.Media3D.Vector3D of WPF (PresentationCore), which Mono lacks:
// the add-in keeps a product's attach translation (mm) in one.
namespace System.Windows.Media.Media3D
{
	public struct Vector3D
	{
		public double X { get; set; }

		public double Y { get; set; }

		public double Z { get; set; }
	}
}
