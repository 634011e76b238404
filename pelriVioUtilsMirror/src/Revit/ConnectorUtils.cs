using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

namespace pelriVio.UtilsMirror.Revit
{
    /// <summary>
    /// All direction checks share the tolerance eps of 0.0001.
    /// </summary>
    public class ConnectorUtils
    {
        /// <summary>
        /// Two Connectors are considered opposing, if their CoordSystem-Z-Vectors are opposite to each other.
        /// </summary>
        /// <param name="connector1"></param>
        /// <param name="connector2"></param>
        /// <param name="bCheckIfOnTheSameLine"></param>
        /// <param name="bCheckIfInOppositeDirections"></param>
        /// <returns></returns>
        public static bool areConnectorsOpposing(Connector connector1, Connector connector2, bool bCheckIfOnTheSameLine = true, bool bCheckIfInOppositeDirections = true)
        {
            return areConnectorsOpposing(connector1.CoordinateSystem.Origin, connector1.CoordinateSystem.BasisZ, connector2.CoordinateSystem.Origin, connector2.CoordinateSystem.BasisZ, bCheckIfOnTheSameLine, bCheckIfInOppositeDirections);
        }

        /// <summary>
        /// The rule of areConnectorsOpposing on the connectors' origins and CoordSystem-Z-Vectors.
        /// </summary>
        public static bool areConnectorsOpposing(XYZ origin1, XYZ basisZ1, XYZ origin2, XYZ basisZ2, bool bCheckIfOnTheSameLine = true, bool bCheckIfInOppositeDirections = true)
        {
            // if the connectors' ZVectors are not opposing, return false
            if (!basisZ1.Normalize().VectorIsAlmostEqualTo(basisZ2.Normalize().Negate(), eps))
                return false;

            // check if the origin of the connectors are in the same direction
            // to check that, get the location between the connector's origins.
            // then create a new point in the direction of the BasisZ of either of the connectors (here: connector1).
            // distance of this new freshly created point to the zMiddlePoint should be smaller than its distance to the origin of the connector.
            if (bCheckIfInOppositeDirections)
            {
                // Moving half the origin distance from connector 1 along its Z: if that lands
                // closer to the midpoint, Z points toward the other connector. E.g. origins 0 and
                // 10 on X, Z = +X: new point 5 hits the midpoint, so false.
                double lLength = origin1.DistanceTo(origin2);
                XYZ zMiddlePoint = (origin1 + origin2) / 2.0;
                XYZ c1OriginPt = origin1;
                XYZ newPt = c1OriginPt + basisZ1.Normalize() * lLength / 2.0;

                if (newPt.DistanceTo(zMiddlePoint) < c1OriginPt.DistanceTo(zMiddlePoint))
                    return false;
            }

            // if they should not be on the same line, we are done here.
            if (!bCheckIfOnTheSameLine)
                return true;

            // check if the ConnectorNormals are along the line between the connectors.
            var newDirection = (origin2 - origin1).Normalize();

            // if the new direction is not matching either the CoordinateSystems BasisZ of connector1 or connector2 return false.
            if (!newDirection.VectorIsAlmostEqualTo(basisZ1.Normalize(), eps) &&
                !newDirection.VectorIsAlmostEqualTo(basisZ2.Normalize(), eps))
                return false;

            return true;
        }

        /// <summary>
        /// Two Connectors are considered opposing, if their CoordSystem-Z-Vectors are opposite to each other.
        /// </summary>
        /// <param name="connectors"></param>
        /// <param name="bCheckIfOnTheSameLine"></param>
        /// <param name="bCheckIfInOppositeDirections"></param>
        /// <returns></returns>
        public static bool areConnectorsOpposing(ConnectorSet connectors, bool bCheckIfOnTheSameLine = true, bool bCheckIfInOppositeDirections = true)
        {
            // Only a set of exactly two connectors is tested; any other size returns false.
            Connector c1 = null;
            Connector c2 = null;

            if (connectors.Size != 2)
            {
                // we expect the function to be called with only two connectors
                return false;
            }
            else
            {
                foreach (Connector con in connectors)
                {
                    if(c1 == null)
                        c1 = con;
                    else if(c2 == null)
                        c2 = con;
                }
            }

            if (c1 == null || c2 == null)
                return false;

            return areConnectorsOpposing(c1, c2, bCheckIfOnTheSameLine, bCheckIfInOppositeDirections);
        }

        public static bool areConnectorsOpposing(ConnectorElement connector1, ConnectorElement connector2, bool bCheckIfOnTheSameLine = true, bool bCheckIfInOppositeDirections = true)
        {
            return areConnectorsOpposing(connector1.CoordinateSystem.Origin, connector1.CoordinateSystem.BasisZ, connector2.CoordinateSystem.Origin, connector2.CoordinateSystem.BasisZ, bCheckIfOnTheSameLine, bCheckIfInOppositeDirections);
        }

        /// <summary>
        /// Returns null when no connector matches, also for elements without connectors.
        /// </summary>
        public static Connector getConnectorFromId(Element element, int connectorId)
        {
            ConnectorSet cs = getConnectors(element);
            foreach (Connector c in cs)
            {
                if (c.Id == connectorId)
                    return c;
            }

            return null;
        }

        /// <summary>
        /// Returns the Connectors of the Element, optionally including also the references
        /// </summary>
        /// <param name="element"></param>
        /// <param name="bOnlyPhysical">include/exclude references to connectors</param>
        /// <returns></returns>
        public static ConnectorSet getConnectors(Element element, bool bOnlyPhysical = false)
        {
            FamilyInstance fi = element as FamilyInstance;
            Pipe p = element as Pipe;
            Duct d = element as Duct;
            ConnectorSet cs = new ConnectorSet();

            if (fi?.MEPModel?.ConnectorManager != null)
            {
                cs = fi.MEPModel.ConnectorManager.Connectors;
            }
            else if (p != null)
            {
                cs = p.ConnectorManager.Connectors;
            }
            else if (d != null)
            {
                cs = d.ConnectorManager.Connectors;
            }
            else
            {
                //just ignore that
            }

            // if references should be included, return right away!
            if (!bOnlyPhysical)
                return cs;

            // filter ConnectorSet to contain only "physical" connectors
            ConnectorSet csFiltered = new ConnectorSet();

            // Keeps End, Curve and Physical connectors, dropping logical and other reference
            // kinds.
            foreach (Connector c in cs)
            {
                // filter connectorType to only
                if (c.ConnectorType != ConnectorType.End && c.ConnectorType != ConnectorType.Curve &&
                    c.ConnectorType != ConnectorType.Physical)
                    continue;

                csFiltered.Insert(c);
            }

            return csFiltered;
        }

        /// <summary>
        /// Returns the first physical connector of another element that is connected to the given one.
        /// </summary>
        /// <param name="connector">The connector whose connected counterpart is looked up</param>
        /// <returns></returns>
        public static Connector getConnectedPhysicalConnector(Connector connector)
        {
            // Skips references that belong to the same owner, then returns the first that passes
            // the type filter, or null.
            ConnectorSet cs = connector.AllRefs;

            foreach (Connector c in cs)
            {
                if (c.Owner.Id.IntegerValue == connector.Owner.Id.IntegerValue)
                    continue;

                // filter connectorType to only return relevant connectors
                if (c.ConnectorType != ConnectorType.End && c.ConnectorType != ConnectorType.Curve &&
                    c.ConnectorType != ConnectorType.Physical)
                    continue;

                return c;
            }

            return null;
        }

        /// <summary>
        /// Tests each unordered pair once; a connector may appear in several pairs, and only
        /// unpaired ones go to singleLeftOvers.
        /// </summary>
        public static List<ConnectorSet> getOpposingConnectors(ConnectorSet connectors, out ConnectorSet singleLeftOvers, bool bCheckIfOnTheSameLine = true, bool bCheckIfInOppositeDirections = true)
        {
            singleLeftOvers = new ConnectorSet();
            List<ConnectorSet> opposList = new List<ConnectorSet>();
            Dictionary<Connector, bool> connBools = new Dictionary<Connector, bool>();
            foreach (Connector c in connectors)
            {
                // Add throws on a connector already present, so duplicates in the input fail here.
                connBools.Add(c, false);
            }

            int outerCount = -1;
            foreach (Connector c1 in connectors)
            {
                outerCount++;

                int innerCount = -1;
                foreach (Connector c2 in connectors)
                {
                    innerCount++;

                    // Only check next entries
                    if (innerCount <= outerCount)
                        continue;

                    if (areConnectorsOpposing(c1, c2, bCheckIfOnTheSameLine, bCheckIfInOppositeDirections))
                    {
                        ConnectorSet cs = new ConnectorSet();
                        cs.Insert(c1);
                        cs.Insert(c2);

                        opposList.Add(cs);
                        connBools[c1] = true;
                        connBools[c2] = true;
                    }
                }
            }

            foreach (var entry in connBools)
            {
                if (!entry.Value)
                    singleLeftOvers.Insert(entry.Key);
            }

            return opposList;
        }

        /// <summary>
        /// List version of getOpposingConnectors with the same pairing and leftover rules.
        /// </summary>
        public static List<List<ConnectorElement>> getOpposingConnectorElements(List<ConnectorElement> connectors, out List<ConnectorElement> singleLeftOvers,
            bool bCheckIfOnTheSameLine = true, bool bCheckIfInOppositeDirections = true)
        {
            singleLeftOvers = new List<ConnectorElement>();
            List<List<ConnectorElement>> opposList = new List<List<ConnectorElement>>();
            Dictionary<ConnectorElement, bool> connBools = new Dictionary<ConnectorElement, bool>();
            foreach (ConnectorElement c in connectors)
            {
                connBools.Add(c, false);
            }

            int outerCount = -1;
            foreach (ConnectorElement c1 in connectors)
            {
                outerCount++;

                int innerCount = -1;
                foreach (ConnectorElement c2 in connectors)
                {
                    innerCount++;

                    // Only check next entries
                    if (innerCount <= outerCount)
                        continue;

                    if (areConnectorsOpposing(c1, c2, bCheckIfOnTheSameLine, bCheckIfInOppositeDirections))
                    {
                        List<ConnectorElement> cs = new List<ConnectorElement>();
                        cs.Add(c1);
                        cs.Add(c2);

                        opposList.Add(cs);
                        connBools[c1] = true;
                        connBools[c2] = true;
                    }
                }
            }

            foreach (var entry in connBools)
            {
                if (!entry.Value)
                    singleLeftOvers.Add(entry.Key);
            }

            return opposList;
        }

        private static double eps = 0.0001;
    }
}
