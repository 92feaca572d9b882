using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;

namespace pelriVio.UtilsMirror.Revit
{
    /// <summary>
    /// Static helpers over Revit MEP connectors. Every overload reads CoordinateSystem, so each
    /// connector passed in must have one.
    /// </summary>
    public class ConnectorUtils
    {
        //Check if the two provided connectors point in opposing directions + same line (Hopefully) connected directly and not the least on the same line
        public static bool areConnectorsOpposing(Connector connector1, Connector connector2, bool bCheckIfOnTheSameLine = true, bool bCheckIfInOppositeDirections = true)
        {
            //Exact opposite directions
            if (!connector1.CoordinateSystem.BasisZ.Normalize().IsAlmostEqualTo(connector2.CoordinateSystem.BasisZ.Normalize().Negate())) return false;

            // This test keeps facing pairs and rejects back-to-back ones. Example: origins at x=0
            // and x=10 with connector1 facing +X. Moving 5 along Z lands on the midpoint at
            // distance 0, which is less than 5, so the pair returns false. With Z facing -X the
            // distance grows to 10 and the pair passes.
            if (bCheckIfInOppositeDirections)
            {
                //Also check if the Z direction of both connectors are pointing away from each other
                double length = connector1.CoordinateSystem.Origin.DistanceTo(
                    connector2.CoordinateSystem.Origin
                    );

                //Imagine if we move both Z vectors to the halfway-point, are they going to intersect?

                //The point between
                XYZ Middle = (connector1.CoordinateSystem.Origin + connector2.CoordinateSystem.Origin) / 2.0;

                //Current Pos
                XYZ CurrPos = connector1.CoordinateSystem.Origin;

                //The new virtual position, after moving half of the actual distance in the direction of the Z vector
                XYZ virtualNewPos = CurrPos + connector1.CoordinateSystem.BasisZ.Normalize() * (length / 2);

                //Check if the Z vector (orientation) will STILL be away from the middle
                double newVirtualDistanceToMiddle = virtualNewPos.DistanceTo(Middle);

                //Was its distance to the middle bigger
                double origDistanceToMiddle = CurrPos.DistanceTo(Middle);

                //If moving it brought it closer to the middle, then we failed the check
                if (newVirtualDistanceToMiddle < origDistanceToMiddle) return false;
            }

            // The on-the-same-line test below runs only when this flag is set. Skipping it accepts
            // parallel connectors that are offset sideways.
            if (!bCheckIfOnTheSameLine) return true;

            //On the same line
            //dir to the second obj
            XYZ dirToTheOtherObj = (connector2.CoordinateSystem.Origin - connector1.CoordinateSystem.Origin).Normalize();

            //either one of the two detected orientations must follow that
            if (
                (!dirToTheOtherObj.IsAlmostEqualTo(connector1.CoordinateSystem.BasisZ.Normalize()) && !dirToTheOtherObj.IsAlmostEqualTo(connector2.CoordinateSystem.BasisZ.Normalize()))
                ) return false;

            // Coincident origins give a zero direction vector, which fails both comparisons above,
            // so such a pair is rejected here unless the same-line check is turned off.
            return true;
        }

        /// <summary>
        /// Anything other than exactly two connectors returns false.
        /// </summary>
        public static bool areConnectorsOpposing(ConnectorSet connectors, bool bCheckIfOnTheSameLine = true, bool bCheckIfInOppositeDirections = true)
        {
            Connector c1 = null;
            Connector c2 = null;

            if (connectors.Size != 2) return false;
            foreach (Connector c in connectors)
            {
                // Takes the first two in enumeration order. The size check above means there are
                // never more than two.
                if (c1 == null)
                { c1 = c; }
                else if (c2 == null)
                { c2 = c; }
            }
            if (c1 == null || c2 == null) return false;
            return areConnectorsOpposing(c1, c2, bCheckIfOnTheSameLine, bCheckIfInOppositeDirections);
        }

        /// <summary>
        /// Same tests as the Connector overload, applied to family-editor ConnectorElements.
        /// Changes to one should be mirrored in the other.
        /// </summary>
        public static bool areConnectorsOpposing(ConnectorElement connector1, ConnectorElement connector2, bool bCheckIfOnTheSameLine = true, bool bCheckIfInOppositeDirections = true)
        {
            //Exact opposite directions
            if (!connector1.CoordinateSystem.BasisZ.Normalize().IsAlmostEqualTo(connector2.CoordinateSystem.BasisZ.Normalize().Negate())) return false;

            if (bCheckIfInOppositeDirections)
            {
                //Also check if the Z direction of both connectors are pointing away from each other
                double length = connector1.CoordinateSystem.Origin.DistanceTo(
                    connector2.CoordinateSystem.Origin
                    );

                //Imagine if we move both Z vectors to the halfway-point, are they going to intersect?

                //The point between
                XYZ Middle = (connector1.CoordinateSystem.Origin + connector2.CoordinateSystem.Origin) / 2.0;

                //Current Pos
                XYZ CurrPos = connector1.CoordinateSystem.Origin;

                //The new virtual position, after moving half of the actual distance in the direction of the Z vector
                XYZ virtualNewPos = CurrPos + connector1.CoordinateSystem.BasisZ.Normalize() * (length / 2);

                //Check if the Z vector (orientation) will STILL be away from the middle
                double newVirtualDistanceToMiddle = virtualNewPos.DistanceTo(Middle);

                //Was its distance to the middle bigger
                double origDistanceToMiddle = CurrPos.DistanceTo(Middle);

                //If moving it brought it closer to the middle, then we failed the check
                if (newVirtualDistanceToMiddle < origDistanceToMiddle) return false;
            }

            if (!bCheckIfOnTheSameLine) return true;

            //On the same line
            //dir to the second obj
            XYZ dirToTheOtherObj = (connector2.CoordinateSystem.Origin - connector1.CoordinateSystem.Origin).Normalize();

            //either one of the two detected orientations must follow that
            if (
                (
                !dirToTheOtherObj.IsAlmostEqualTo(connector1.CoordinateSystem.BasisZ.Normalize()) &&
                !dirToTheOtherObj.IsAlmostEqualTo(connector2.CoordinateSystem.BasisZ.Normalize())                
                )
                ) return false;

            return true;
        }

        //Get the connector with the provided ID
        public static Connector getConnectorFromId(Element element, int connectorId)
        {
            // All connector types are searched here, including logical ones. Returns null when the
            // id is not found or the element has no connectors.
            foreach (Connector conn in ConnectorUtils.getConnectors(element, false) ?? new ConnectorSet())
            {
                if (conn.Id == connectorId) return conn;
            }
            return null;
        }

        //Return all the connectors of a provided element
        public static ConnectorSet getConnectors(Element element, bool bOnlyPhysical = false)
        {
            // Only FamilyInstance, Pipe and Duct are handled. Any other element leaves connectors
            // null, and the physical filter below would then throw on it.
            FamilyInstance asFI = ((element) as FamilyInstance);
            Pipe asPipe = ((element) as Pipe);
            Duct asDuct = ((element) as Duct);
            ConnectorSet connectors = null;
            // A FamilyInstance with no MEPModel would throw here.
            if (asFI != null) { connectors = asFI.MEPModel.ConnectorManager.Connectors; }
            else if (asPipe != null) { connectors = asPipe.ConnectorManager.Connectors; }
            else if (asDuct != null) { connectors = asDuct.ConnectorManager.Connectors; }

            // The unfiltered path returns the element's own set. The filtered path builds a new
            // one.
            if (!bOnlyPhysical) return connectors;
            //physical
            ConnectorSet rCs = new ConnectorSet();
            foreach (Connector c in connectors)
            {
                // End, Curve and Physical count as physical. Logical and other types are dropped.
                if (c.ConnectorType == ConnectorType.End || c.ConnectorType == ConnectorType.Curve || c.ConnectorType == ConnectorType.Physical)
                { rCs.Insert(c); }
            }

            return rCs;
        }

        //Find the connector on the other end that is connected to the provided one (Physical ones only).
        public static Connector getConnectedPhysicalConnector(Connector connector)
        {
            // AllRefs includes references back to the same element, so the owner comparison skips
            // them. The first physical match wins and null is returned if there is none.
            foreach (Connector refConnector in connector.AllRefs)
            {
                if (refConnector.Owner.Id.IntegerValue == connector.Owner.Id.IntegerValue) continue;
                if (refConnector.ConnectorType == ConnectorType.End || refConnector.ConnectorType == ConnectorType.Curve || refConnector.ConnectorType == ConnectorType.Physical)
                {
                    return refConnector;
                }
            }
            return null;
        }

        //Group the connectors of the provided connector set in groups of 2, that are opposing each-other (meaning that they are at a 180 degree angle between each-other)
        public static List<ConnectorSet> getOpposingConnectors(ConnectorSet connectors,out ConnectorSet singleLeftOvers, bool bCheckIfOnTheSameLine = true, bool bCheckIfInOppositeDirections = true)
        {
            // Each unordered pair is tested once, because the inner loop skips indices at or
            // before the outer one. A connector that opposes several others appears in several
            // pairs, and pairs are not exclusive. Connectors in no pair are returned through
            // singleLeftOvers.
            singleLeftOvers = new ConnectorSet();
            List<ConnectorSet> opposingConnectors = new List<ConnectorSet>();
            Dictionary<Connector, bool> paired = new Dictionary<Connector, bool>();
            // A duplicate connector in the set would make Add throw.
            foreach (Connector c in connectors) paired.Add(c, false);

            int idx = -1;
            foreach (Connector c in connectors)
            {
                idx++;
                int idx2 = -1;
                foreach (Connector c2 in connectors)
                {
                    idx2++;
                    if (idx2 <= idx) continue;

                    // For n connectors this makes n(n-1)/2 tests. For example, 4 connectors give 6
                    // tests.
                    if (areConnectorsOpposing(c, c2, bCheckIfOnTheSameLine, bCheckIfInOppositeDirections))
                    {
                        ConnectorSet FoundPair = new ConnectorSet();
                        FoundPair.Insert(c);
                        FoundPair.Insert(c2);
                        opposingConnectors.Add(FoundPair);
                        paired[c] = true;
                        paired[c2] = true;
                    }
                }
            }
            foreach (var keyValue in paired)
            {
                if (!keyValue.Value)
                {
                    singleLeftOvers.Insert(keyValue.Key);
                }
            }
            return opposingConnectors;
        }

        //Group the connectors of the provided list in groups of 2, that are opposing each-other (meaning that they are at a 180 degree angle between each-other)
        //and wrap each pair of connectors into its own list.
        public static List<List<ConnectorElement>> getOpposingConnectorElements(List<ConnectorElement> connectors, out List<ConnectorElement> singleLeftOvers, bool bCheckIfOnTheSameLine = true, bool bCheckIfInOppositeDirections = true)
        {
            // List-based counterpart of getOpposingConnectors. The same pairing rules apply, and
            // duplicate list entries make the dictionary Add throw.
            singleLeftOvers = new List<ConnectorElement>();
            List<List<ConnectorElement>> opposingConnectors = new List<List<ConnectorElement>>();
            Dictionary<ConnectorElement, bool> paired = new Dictionary<ConnectorElement, bool>();
            foreach (var c in connectors) paired.Add(c, false);

            int idx = -1;
            foreach (ConnectorElement c in connectors)
            {
                idx++;
                int idx2 = -1;
                foreach (ConnectorElement c2 in connectors)
                {
                    idx2++;
                    if (idx2 <= idx) continue;

                    if (areConnectorsOpposing(c, c2, bCheckIfOnTheSameLine, bCheckIfInOppositeDirections))
                    {
                        List<ConnectorElement> FoundPair = new List<ConnectorElement>();
                        FoundPair.Add(c);
                        FoundPair.Add(c2);
                        opposingConnectors.Add(FoundPair);
                        paired[c] = true;
                        paired[c2] = true;
                    }
                }
            }
            foreach (var keyValue in paired)
            {
                if (!keyValue.Value)
                {
                    singleLeftOvers.Add(keyValue.Key);
                }
            }

            return opposingConnectors;
        }
    }
}
