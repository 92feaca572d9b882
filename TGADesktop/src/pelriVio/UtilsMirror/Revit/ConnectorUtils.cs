/*
 * Tests whether two MEP connectors face each other: their Z axes must be antiparallel,
 * connector1's axis optionally must not point toward connector2, and optionally the two origins
 * must lie on the axis line. The pairing helpers compare every unordered pair in a set with that
 * test and report the pairs plus the connectors left unmatched. Separate overloads apply the same
 * tests to Connector and ConnectorElement objects. Other helpers collect an element's connectors
 * by element type, find one by id, or find the connector on another element that a given connector
 * is joined to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

namespace pelriVio.UtilsMirror.Revit
{
    /// <summary>
    ///  Some methods for the Connector Class and others...
    /// </summary>
    public class ConnectorUtils
    {
        /// <summary>
        ///  Returns if the 2 connectors are aligned and opposing.
        /// </summary>
        public static bool areConnectorsOpposing(Autodesk.Revit.DB.Connector connector1, Autodesk.Revit.DB.Connector connector2, bool bCheckIfOnTheSameLine = true, bool bCheckIfInOppositeDirections = true)
        {
            //is aligned
            if (!connector1.CoordinateSystem.BasisZ.Normalize().IsAlmostEqualTo(connector2.CoordinateSystem.BasisZ.Normalize().Negate()))
            {
                // Z axes must be antiparallel within tolerance: (1,0,0) against (-1,0,0) passes,
                // while (1,0,0) against (0,1,0), or both set to (1,0,0), fails.
                return false;
            }

            if (bCheckIfInOppositeDirections)
            {
                XYZ basis = connector1.CoordinateSystem.Origin;
                double distanceBetweenTheTwoConnectors = connector1.CoordinateSystem.Origin.DistanceTo(connector2.CoordinateSystem.Origin);
                XYZ midPointBetweenTheTwoConnectors = (connector1.CoordinateSystem.Origin + connector2.CoordinateSystem.Origin) / 2.0;
                XYZ movedBasis = basis + connector1.CoordinateSystem.BasisZ.Normalize() * distanceBetweenTheTwoConnectors / 2.0;
                // Stepping half the distance along connector1's Z axis lands nearer the midpoint
                // only when that axis leans toward connector2. Example: origins (0,0,0) and
                // (10,0,0), so the midpoint is (5,0,0). With Z1=(1,0,0) the step reaches (5,0,0)
                // at distance 0, which is less than 5, so the result is false. With Z1=(-1,0,0) it
                // reaches (-5,0,0) at distance 10, so the check passes. Coincident origins give
                // equal distances and pass.
                if (movedBasis.DistanceTo(midPointBetweenTheTwoConnectors) < basis.DistanceTo(midPointBetweenTheTwoConnectors))
                {
                    return false;
                }
            }
            // Without the line check, the axis test alone, plus the direction test when enabled,
            // decides the result.
            if (!bCheckIfOnTheSameLine)
            {
                return true;
            }
            // The direction from origin1 to origin2 must match one of the two Z axes. With the
            // example above and Z2=(1,0,0), the direction (1,0,0) matches. Moving origin2 to
            // (10,3,0) tilts the direction off the axis, so the result is false.
            XYZ vect = (connector2.CoordinateSystem.Origin - connector1.CoordinateSystem.Origin).Normalize();
            if (!vect.IsAlmostEqualTo(connector1.CoordinateSystem.BasisZ.Normalize()) &&
                !vect.IsAlmostEqualTo(connector2.CoordinateSystem.BasisZ.Normalize()))
            {
                return false;
            }
            return true;
        }

        public static bool areConnectorsOpposing(Autodesk.Revit.DB.ConnectorSet connectors, bool bCheckIfOnTheSameLine = true, bool bCheckIfInOppositeDirections = true)
        {
            Autodesk.Revit.DB.Connector connector1 = null;
            Autodesk.Revit.DB.Connector connector2 = null;
            // Only a set of exactly two qualifies; empty sets or sets of three or more return
            // false without any geometry test.
            if (connectors.Size != 2)
            {
                return false;
            }
            // The first connector in enumeration order becomes connector1, whose Z axis the
            // direction test uses.
            foreach (Connector conn in connectors)
            {
                if (connector1 == null)
                {
                    connector1 = conn;
                }
                else if (connector2 == null)
                {
                    connector2 = conn;
                }
            }
            if (connector1 == null || connector2 == null)
            {
                return false;
            }
            return areConnectorsOpposing(connector1, connector2, bCheckIfOnTheSameLine, bCheckIfInOppositeDirections);
        }

           
        /// <summary>
        /// Repeats the Connector overload's three tests using ConnectorElement coordinate systems;
        /// changes to one overload need matching changes in the other.
        /// </summary>
        public static bool areConnectorsOpposing(Autodesk.Revit.DB.ConnectorElement connector1, Autodesk.Revit.DB.ConnectorElement connector2, bool bCheckIfOnTheSameLine = true, bool bCheckIfInOppositeDirections = true)
        {
            //is aligned
            if (!connector1.CoordinateSystem.BasisZ.Normalize().IsAlmostEqualTo(connector2.CoordinateSystem.BasisZ.Normalize().Negate()))
            {
                return false;
            }

            if (bCheckIfInOppositeDirections)
            {
                XYZ basis = connector1.CoordinateSystem.Origin;
                double distanceBetweenTheTwoConnectors = connector1.CoordinateSystem.Origin.DistanceTo(connector2.CoordinateSystem.Origin);
                XYZ midPointBetweenTheTwoConnectors = (connector1.CoordinateSystem.Origin + connector2.CoordinateSystem.Origin) / 2.0;
                XYZ movedBasis = basis + connector1.CoordinateSystem.BasisZ.Normalize() * distanceBetweenTheTwoConnectors / 2.0;
                if (movedBasis.DistanceTo(midPointBetweenTheTwoConnectors) < basis.DistanceTo(midPointBetweenTheTwoConnectors))
                {
                    return false;
                }
            }
            if (!bCheckIfOnTheSameLine)
            {
                return true;
            }
            XYZ vect = (connector2.CoordinateSystem.Origin - connector1.CoordinateSystem.Origin).Normalize();
            if (!vect.IsAlmostEqualTo(connector1.CoordinateSystem.BasisZ.Normalize()) &&
                !vect.IsAlmostEqualTo(connector2.CoordinateSystem.BasisZ.Normalize()))
            {
                return false;
            }
            return true;
        }


        /// <summary>
        ///  Returns the connector corresponding to the connectorId parameter from the element given as parameter
        /// </summary>
        public static Connector getConnectorFromId(Element element, int connectorId)
        {
            // An element that is not a FamilyInstance, Pipe or Duct has no connectors.
            foreach (Connector conn in getConnectors(element) ?? new ConnectorSet())
            {
                // The first connector whose Id matches is returned; null comes back when none
                // matches or the element has no connectors.
                if (conn.Id == connectorId)
                { return conn; }
            }
            return null;
        }

        /// <summary>
        ///  Return a ConnectorSet from a given element (a ConnectorSet only do one level of recursivity...)
        /// </summary>
        public static ConnectorSet getConnectors(Element element, bool bOnlyPhysical = false)
        {
            FamilyInstance f = element as FamilyInstance;
            Pipe p = (element as Pipe);
            Duct d = (element as Duct);
            ConnectorSet cSet = null;
            // Chooses the connector manager by element type, going through MEPModel for family
            // instances; any other element type leaves cSet null.
            if (f != null)
            {
                cSet = f.MEPModel.ConnectorManager.Connectors;
            }
            else if (p != null)
            {
                cSet = p.ConnectorManager.Connectors;
            }
            else if (d != null)
            {
                cSet = d.ConnectorManager.Connectors;
            }

            if (!bOnlyPhysical)
            {
                // This branch returns the manager's own set unfiltered, or null for element types
                // not handled above.
                return cSet;
            }
            else
            {
                ConnectorSet newCset = new ConnectorSet();
                foreach (Connector c in cSet)
                {
                    // Keeps Physical, End and Curve connectors and drops every other connector
                    // type, such as Logical.
                    if (c.ConnectorType == ConnectorType.Physical
                        || c.ConnectorType == ConnectorType.End
                        || c.ConnectorType == ConnectorType.Curve)
                    {
                        newCset.Insert(c);
                    }
                }
                return newCset;
            }
        }

        /// <summary>
        ///  Get the connector from an element which is connected to the given Connector
        /// </summary>
        public static Connector getConnectedPhysicalConnector(Connector connector)
        {
            // AllRefs lists the connectors this one is joined to; those owned by the same element
            // are skipped by comparing element ids as integers.
            foreach (Connector c in connector.AllRefs)
            {
                if (c.Owner.Id.IntegerValue != connector.Owner.Id.IntegerValue)
                {
                    if (c.ConnectorType == ConnectorType.Physical
                            || c.ConnectorType == ConnectorType.End
                            || c.ConnectorType == ConnectorType.Curve)
                    {
                        // The first joined connector of a physical kind on another element is
                        // returned, and null is returned if there is none.
                        return c;
                    }
                }
            }
            return null;
        }

        public static List<ConnectorSet> getOpposingConnectors(ConnectorSet connectors, out ConnectorSet singleLeftOvers, bool bCheckIfOnTheSameLine = true, bool bCheckIfInOppositeDirections = true)
        {
            singleLeftOvers = new ConnectorSet();
            List<ConnectorSet> pairedConnectors = new List<ConnectorSet>();
            // Records whether each connector has joined at least one pair, so the unpaired ones
            // can be listed afterwards.
            Dictionary<Connector, bool> availableConnectors = new Dictionary<Connector, bool>();
            foreach (Connector cn in connectors)
            {
                availableConnectors.Add(cn, false);
            }
            int i = -1;
            foreach (Connector c1 in connectors)
            {
                ++i;
                int j = -1;
                foreach (Connector c2 in connectors)
                {
                    ++j;
                    // The index test checks each unordered pair once with the earlier connector as
                    // c1; three connectors give the pairs (0,1), (0,2) and (1,2).
                    if (j > i)
                    {
                        if(areConnectorsOpposing(c1, c2, bCheckIfOnTheSameLine, bCheckIfInOppositeDirections))
                        {
                            ConnectorSet newSet = new ConnectorSet();
                            newSet.Insert(c1);
                            newSet.Insert(c2);
                            pairedConnectors.Add(newSet);
                            // Pairing is not exclusive: a connector that opposes several others
                            // appears in each of those pairs.
                            availableConnectors[c1] = true;
                            availableConnectors[c2] = true;
                        }
                    }
                }
            }
            // Connectors never flagged go to singleLeftOvers, so each input connector ends up
            // either in at least one pair or in the leftovers.
            foreach (KeyValuePair<Connector, bool> kvp in availableConnectors)
            {
                if (kvp.Value == false)
                {
                    singleLeftOvers.Insert(kvp.Key);
                }
            }
            return pairedConnectors;
        }

               
        /// <summary>
        /// The same pairing algorithm as getOpposingConnectors, applied to a list of
        /// ConnectorElement objects and returning plain lists.
        /// </summary>
        public static List<List<ConnectorElement>> getOpposingConnectorElements(List<ConnectorElement> connectors, out List<ConnectorElement> singleLeftOvers, bool bCheckIfOnTheSameLine = true, bool bCheckIfInOppositeDirections = true)
        {
            singleLeftOvers = new List<ConnectorElement>();
            List<List<ConnectorElement>> pairedConnectors = new List<List<ConnectorElement>>();
            Dictionary<ConnectorElement, bool> availableConnectors = new Dictionary<ConnectorElement, bool>();
            foreach (ConnectorElement cn in connectors)
            {
                availableConnectors.Add(cn, false);
            }
            int i = -1;
            foreach (ConnectorElement c1 in connectors)
            {
                ++i;
                int j = -1;
                foreach (ConnectorElement c2 in connectors)
                {
                    ++j;
                    if (j > i)
                    {
                        if(areConnectorsOpposing(c1, c2, bCheckIfOnTheSameLine, bCheckIfInOppositeDirections))
                        {
                            List<ConnectorElement> newSet = new List<ConnectorElement>();
                            newSet.Add(c1);
                            newSet.Add(c2);
                            pairedConnectors.Add(newSet);
                            availableConnectors[c1] = true;
                            availableConnectors[c2] = true;
                        }
                    }
                }
            }
            foreach (KeyValuePair<ConnectorElement, bool> kvp in availableConnectors)
            {
                if (kvp.Value == false)
                {
                    singleLeftOvers.Add(kvp.Key);
                }
            }
            return pairedConnectors;
        }
    }
}
