/*
 * Draws geometry from an IMeshProvider into Revit 3D views through the DirectContext3D external
 * service. DrawingServer answers the service's queries, and on each RenderScene call it keeps one
 * RenderingPassBufferStorage for either the opaque or the transparent pass, rebuilding it whenever
 * NeedsUpdate reports a change. A storage asks the provider for triangles once, when it is built,
 * and keeps those buffers, while lines are requested again on every flush. Before streaming, the
 * storage sets the provider's View, so the provider can return geometry specific to that view.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.DirectContext3D;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.UI;

namespace pelriVio.UtilsMirror.Revit.Views
{
    /// <summary>
    /// StreamTriangles runs only when a storage is rebuilt, but StreamLines runs on every flush.
    /// The primitive counts are numbers of triangles or lines, not numbers of indices, and View is
    /// always set before triangles are requested.
    /// </summary>
    public interface IMeshProvider
    {
        /// <summary>
        /// Decides which of the server's two storages RenderScene builds, and what
        /// UseInTransparentPass reports to Revit.
        /// </summary>
        bool RequiresTransparentPass { get; }
        /// <summary>
        /// When true, the storage records the view direction, so rotating the camera also causes a
        /// rebuild.
        /// </summary>
        bool RequiresCameraChangePass { get; }
        BoundingBoxXYZ BoundingBox { get; }
        View View { get; set; }
        void StreamTriangles( out int iVertexBufferCount,
                              out VertexBuffer oVertexBuffer,
                              out int iPrimitiveCount,
                              out IndexBuffer oIndexBuffer);
        void StreamLines(out int iVertexBufferCount,
                         out VertexBuffer oVertexBuffer,
                         out int iPrimitiveCount,
                         out IndexBuffer oIndexBuffer);
    }

    public class DrawingServer : IDirectContext3DServer
    {
        System.Guid guid_;
        IMeshProvider meshProvider_;
        /// <summary>
        /// Holds the triangle buffers for one rendering pass, together with the view and display
        /// style they were built for.
        /// </summary>
        internal class RenderingPassBufferStorage
        {
            double zoomScale_;
            XYZ viewDirection_;

            IMeshProvider meshProvider_;

            public RenderingPassBufferStorage(View view, DisplayStyle displayStyle, IMeshProvider meshProvider)
            {
                DisplayStyle = displayStyle;
                View = view;

                meshProvider_ = meshProvider;

                // Otherwise viewDirection_ stays null, and NeedsUpdate then never treats a
                // direction change as a reason to rebuild.
                if (meshProvider.RequiresCameraChangePass)
                    viewDirection_ = view.ViewDirection;

                // We need positions and colors.
                FormatBits = VertexFormatBits.PositionColored;
                VertexFormat = new VertexFormat(FormatBits);
                // Create the right vertex format and default effect instance.
                EffectInstance = new EffectInstance(FormatBits);

                // We set this because the meshProvider also uses the view to allow for View specific geometry (DrawContext.FlushBuffer requires identical view)
                meshProvider.View = View;

                int vertexBufferCount;
                int primitiveCount;
                VertexBuffer vertexBuffer;
                IndexBuffer indexBuffer;
                // This is the only place triangles are fetched, so they stay fixed until
                // NeedsUpdate causes a new storage to be built.
                meshProvider.StreamTriangles(out vertexBufferCount, out vertexBuffer, out primitiveCount, out indexBuffer);
                VertexBufferCount = vertexBufferCount;
                PrimitiveCount = primitiveCount;
                VertexBuffer = vertexBuffer;
                IndexBuffer = indexBuffer;
            }

            public void FlushBuffer()
            {
                int vertexLinesBufferCount;
                int primitiveLinesCount;
                VertexBuffer outVertexBuffer;
                IndexBuffer outIndexBuffer;
                // Lines are fetched fresh on each flush and are not cached, so they can change
                // without a rebuild.
                meshProvider_.StreamLines(out vertexLinesBufferCount, out outVertexBuffer, out primitiveLinesCount, out outIndexBuffer);
                if (primitiveLinesCount > 0)
                {
                    // The index count is lines times the shorts per line. For example, if
                    // IndexLine takes two shorts, 10 lines give 20.
                    DrawContext.FlushBuffer(
                        outVertexBuffer,
                        vertexLinesBufferCount,
                        outIndexBuffer,
                        primitiveLinesCount * IndexLine.GetSizeInShortInts(),
                        new VertexFormat(VertexFormatBits.PositionColored),
                        new EffectInstance(VertexFormatBits.PositionColored),
                        PrimitiveType.LineList,
                        0,
                        primitiveLinesCount);
                }

                // Triangles use IndexTriangle's size in the same way, so 10 triangles at three
                // shorts each give 30.
                if (PrimitiveCount > 0)
                {
                    // Pass the buffers to the renderer.
                    DrawContext.FlushBuffer(
                        VertexBuffer,
                        VertexBufferCount,
                        IndexBuffer,
                        PrimitiveCount * IndexTriangle.GetSizeInShortInts(),
                        new VertexFormat(VertexFormatBits.PositionColored),
                        new EffectInstance(VertexFormatBits.PositionColored),
                        PrimitiveType.TriangleList,
                        0,
                        PrimitiveCount);
                }
            }

            /// <summary>
            /// The checks run in order: display style first, then zoom or direction, then an empty
            /// buffer, then buffer validity. The zoom check also stores the new scale and
            /// direction, so a change is reported once and not again on later calls.
            /// </summary>
            public bool NeedsUpdate(View view, DisplayStyle newDisplayStyle)
            {
                // If they've changed the display style we always need to rebuild.
                if (newDisplayStyle != DisplayStyle)
                    return true;

                // If the view has zoomed we need to recalculate the tessellation.
                var rect = Autodesk.Revit.DB.DirectContext3D.DrawContext.GetClipRectangle();
                var width = rect.Right - rect.Left;
                // The result is model extent per clip-rectangle pixel. For example, an extent of
                // 50 over 1000 pixels gives 0.05, and any move of more than 0.001 from the stored
                // scale forces a rebuild.
                var zoomScale = DrawContext.GetCamera().HorizontalExtent / width;
                if (System.Math.Abs(zoomScale_ - zoomScale) > 0.001 ||
                    !(viewDirection_?.IsAlmostEqualTo(view.ViewDirection) ?? true))
                {
                    zoomScale_ = zoomScale;
                    viewDirection_ = view.ViewDirection;
                    return true;
                }

                // If there are no primitives, then we've decided to draw nothing last pass.
                if (PrimitiveCount == 0)
                    return false;

                // Otherwise, look to see if our buffers have been invalidated.
                return (VertexBuffer == null || !VertexBuffer.IsValid() ||
                        IndexBuffer == null || !IndexBuffer.IsValid() ||
                        VertexFormat == null || !VertexFormat.IsValid() ||
                        EffectInstance == null || !EffectInstance.IsValid());
            }

            public View View { get; }
            public DisplayStyle DisplayStyle { get; }
            public VertexFormatBits FormatBits { get; }
            public int PrimitiveCount { get; }
            public int VertexBufferCount { get; }
            public VertexBuffer VertexBuffer { get; }
            public IndexBuffer IndexBuffer { get; }
            public VertexFormat VertexFormat { get; }
            public EffectInstance EffectInstance { get; }
        }

        RenderingPassBufferStorage nonTransparentBuffer_;
        RenderingPassBufferStorage transparentBuffer_;
        UIDocument uiDocument_;

        /// <summary>
        /// A new Guid is made for each instance, so every server reports its own server id.
        /// </summary>
        public DrawingServer(UIDocument uiDoc, IMeshProvider meshProvider)
        {
            guid_ = System.Guid.NewGuid();
            uiDocument_ = uiDoc;
            meshProvider_ = meshProvider;
        }
        public System.Guid GroupGuid { get; set; }

        public Document Document
        {
            get { return uiDocument_?.Document; }
        }

        public System.Guid GetServerId()
        {
            return guid_;
        }

        public string GetVendorId()
        {
            return "alnoRix";
        }

        public ExternalServiceId GetServiceId()
        {
            return ExternalServices.BuiltInExternalServices.DirectContext3DService;
        }

        public string GetName()
        {
            return "pelriVio Drawing Server";
        }

        public string GetDescription()
        {
            return "General purpose drawing server for pelriVio CAD Solutions.";
        }

        public string GetApplicationId()
        {
            return "";
        }

        public string GetSourceId()
        {
            return "";
        }

        public bool UsesHandles()
        {
            return false;
        }

        /// <summary>
        /// Drawing is limited to valid 3D views that belong to the same document the server was
        /// created for.
        /// </summary>
        public bool CanExecute(View view)
        {
            return Document?.IsValidObject == true && view?.IsValidObject == true &&
                   view.ViewType == ViewType.ThreeD &&
                   Document.Equals(view.Document);
        }

        public Outline GetBoundingBox(View view)
        {
            try
            {
                // The provider's box is used for every view; the view argument is ignored.
                var bb = meshProvider_.BoundingBox;
                return new Outline(bb.Min, bb.Max);
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        public bool UseInTransparentPass(View view)
        {
            return meshProvider_.RequiresTransparentPass;
        }

        public void RenderScene(View view, DisplayStyle displayStyle)
        {
            try
            {

                // Possibly update our buffers if anything has changed.
                if (!meshProvider_.RequiresTransparentPass)
                {
                    // A missing storage also leads to a build, through the ?? true.
                    if (nonTransparentBuffer_?.NeedsUpdate(view, displayStyle) ?? true)
                        nonTransparentBuffer_ = new RenderingPassBufferStorage(view, displayStyle, meshProvider_);
                }

                // Only one of the two storages is ever built for a given provider setting. That
                // means the other pass finds null and returns without drawing.
                if (meshProvider_.RequiresTransparentPass)
                    if (transparentBuffer_?.NeedsUpdate(view, displayStyle) ?? true)
                        transparentBuffer_ = new RenderingPassBufferStorage(view, displayStyle, meshProvider_);

                // Revit calls RenderScene separately for the opaque and transparent passes, and
                // each call flushes the storage that matches the current pass.
                RenderingPassBufferStorage storage = DrawContext.IsTransparentPass()
                                                   ? transparentBuffer_
                                                   : nonTransparentBuffer_;
                if (storage == null) return;

                // Lines are flushed only when a storage exists for this pass, because they are
                // streamed from inside FlushBuffer.
                storage.FlushBuffer();
            }
            catch (System.Exception)
            {
            }
        }
    }
}
