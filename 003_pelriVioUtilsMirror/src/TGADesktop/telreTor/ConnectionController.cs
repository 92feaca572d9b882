using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using Autodesk.Revit.Application;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Point = Autodesk.Revit.DB.Point;

namespace TGADesktop.telreTor
{
    delegate void AcadStartEventHandlerDelegate(object stateInfo, bool timedOut);

    /// <summary>
    /// The Description strings hold the compass abbreviations, with "H" for hrHor and "-" for
    /// hrChild.
    /// </summary>
    [Obsolete("This struct is obsolete and only for compatibility with older BuildingTools versions")]
    public enum hrtype
    {
        [System.ComponentModel.Description("?")]
        hrUndef,
        [System.ComponentModel.Description("N")]
        hrNord,
        [System.ComponentModel.Description("NE")]
        hrNordost,
        [System.ComponentModel.Description("E")]
        hrOst,
        [System.ComponentModel.Description("SE")]
        hrSuedost,
        [System.ComponentModel.Description("S")]
        hrSued,
        [System.ComponentModel.Description("SW")]
        hrSuedwest,
        [System.ComponentModel.Description("W")]
        hrWest,
        [System.ComponentModel.Description("NW")]
        hrNordwest,
        [System.ComponentModel.Description("H")]
        hrHor,
        [System.ComponentModel.Description("-")]
        hrChild
    };
}
