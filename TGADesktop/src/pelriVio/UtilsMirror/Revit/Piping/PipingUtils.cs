/*
 * Replaces a placed pipe or duct accessory with an instance of another family symbol. The public
 * entry point counts the old instance's connectors, checks how many are in use, and picks one of
 * three strategies. A single connected connector is realigned onto its neighbour and reconnected.
 * Two opposing connectors trigger a network traversal that deletes the old run between outer
 * connectors, places the new symbol at the run's midpoint turned to the old flow direction, and
 * bridges any gaps with new pipe or duct segments. Every other case keeps only the old position
 * and rotation. Each strategy deletes the old element, activates the symbol and creates the new
 * instance before moving it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using pelriVio.UtilsMirror.Revit.Traversion;
using pelriVio.UtilsMirror.Revit.Traversion.TraversionRules;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using Curve = Autodesk.Revit.DB.Curve;

namespace pelriVio.UtilsMirror.Revit.Piping
{
    /// <summary>
    ///     Contains utility methods for working with connectors
    /// </summary>
    public class PipingUtils
    {
        /// <summary>
        /// Records whether the run next to a connector was found as a Pipe, a Duct or neither; this
        /// decides whether Pipe.Create or Duct.Create bridges a gap.
        /// </summary>
        private enum EConnectionType
        {
            eUndefined,
            ePipe,
            eDuct
        }

        /// <summary>
        /// Thrown by the two-connector path before anything is deleted, when the replacement family
        /// yields no opposing connector pair with a usable flow direction; the message goes through
        /// i18n.__TR.
        /// </summary>
        public class NoOpposingConnectorsException : Exception
        {
            public NoOpposingConnectorsException()
                : base(
                    i18n.__TR("Ersetzen nicht möglich. Keine gegenüberliegenden Anschlüsse gefunden.")
                    )
            {
            }
        }

        /// <summary>
        ///     Replaces a family instance
        /// </summary>
        /// <param name="familyInstanceToBeReplaced"></param>
        /// <param name="familySymbolToReplace"></param>
        public static FamilyInstance replacePipeOrDuctAccessory(FamilyInstance familyInstanceToBeReplaced,
            FamilySymbol familySymbolToReplace, UIDocument uiDoc)
        {
            // The null-conditional chain gives null when the instance, its MEPModel, manager or
            // connector set is missing; then neither the ==1 nor the ==2 test holds and the
            // fallback strategy runs.
            int? iConnectorCount = familyInstanceToBeReplaced?.MEPModel?.ConnectorManager?.Connectors?.Size;
            // The && short-circuits, so the opposing check only sees sets of exactly two
            // connectors.
            var bIsConnectorOpposing = iConnectorCount == 2 &&
                                       ConnectorUtils.areConnectorsOpposing(
                                           familyInstanceToBeReplaced.MEPModel.ConnectorManager.Connectors);
            // Starts as true so an instance without a connector set counts as unconnected.
            var bAccessoryHasNoneConnected = true;
            // True only when the used and unused counts match, i.e. nothing is connected; two
            // connectors with one unused gives 2 != 1, so false.
            if (iConnectorCount != null)
                bAccessoryHasNoneConnected = familyInstanceToBeReplaced.MEPModel.ConnectorManager.Connectors.Size ==
                                                  familyInstanceToBeReplaced.MEPModel.ConnectorManager.UnusedConnectors
                                                      .Size;

            FamilyInstance newFamilyInstance = null;
            // Example: one connected connector goes to the one-connector path; two opposing
            // connectors with at least one in use go to the two-connector path; three connectors,
            // two free connectors or two non-opposing ones fall through to the
            // position-and-rotation copy.
            if ((iConnectorCount == 1) && !bAccessoryHasNoneConnected)
                newFamilyInstance = replacePipeOrDuctAccessoryWithOneConnector(familyInstanceToBeReplaced,
                    familySymbolToReplace, uiDoc);
            else if ((iConnectorCount == 2) && bIsConnectorOpposing && !bAccessoryHasNoneConnected)
                newFamilyInstance = replacePipeOrDuctAccessoryWithTwoOpposingConnectors(familyInstanceToBeReplaced,
                    familySymbolToReplace, uiDoc);
            else
                newFamilyInstance = replacePipeOrDuctAccessoryWithTooManyOrNoConnectors(familyInstanceToBeReplaced,
                    familySymbolToReplace
                    , uiDoc);
            // The one- and two-connector paths can return null after the old instance has already
            // been deleted, so callers must handle null.
            return newFamilyInstance;
        }

        /// <summary>
        ///     Replaces a family instance with only one free connector and aligns it to a connector
        /// </summary>
        /// <param name="familyInstanceToBeReplaced"></param>
        /// <param name="familySymbolToReplace"></param>
        /// <param name="uiDoc"></param>
        private static FamilyInstance replacePipeOrDuctAccessoryWithOneConnector(FamilyInstance familyInstanceToBeReplaced,
            FamilySymbol familySymbolToReplace, UIDocument uiDoc)
        {
            // Guards the single-connector assumption that the loops below rely on.
            if (familyInstanceToBeReplaced.MEPModel.ConnectorManager.Connectors.Size != 1) return null;

            Connector connectorAligned = null;
            var structuralType = familyInstanceToBeReplaced.StructuralType;
            var levelId = familyInstanceToBeReplaced.LevelId;
            Transform connectorAlignedLast = null;

            // Only the first connector is read; its frame and its partner are captured here
            // because the owning element is deleted a few lines later.
            foreach (Connector connector in familyInstanceToBeReplaced.MEPModel.ConnectorManager.Connectors)
            {
                connectorAlignedLast = connector.CoordinateSystem;
                // The partner lives on the neighbouring element, so it still exists after the
                // deletion and is the connector the new instance is joined to at the end.
                connectorAligned = ConnectorUtils.getConnectedPhysicalConnector(connector);
                break;
            }

            // The old absolute position becomes the insertion point of the new instance, which is
            // then shifted so its connector lands on the old connector.
            var offsetLast = Transformations.getAbsolutePosition(familyInstanceToBeReplaced);
            var rotLast = Transformations.getAbsoluteRotation(familyInstanceToBeReplaced);
            uiDoc.Document.Delete(familyInstanceToBeReplaced.Id);

            // Regenerates so the deletion is reflected in the document before the new instance is
            // placed.
            uiDoc.Document.Regenerate();

            // A family symbol must be active before NewFamilyInstance can place it.
            familySymbolToReplace.Activate();

            FamilyInstance newFamilyInstance = null;
            // An IntegerValue of -1 is the invalid element id, meaning the old instance had no
            // level, so the overload without a level is used.
            if (levelId.IntegerValue == -1)
                newFamilyInstance = uiDoc.Document.Create.NewFamilyInstance(offsetLast, familySymbolToReplace,
                    structuralType);
            else
                newFamilyInstance = uiDoc.Document.Create.NewFamilyInstance(offsetLast, familySymbolToReplace,
                    uiDoc.Document.GetElement(levelId) as Level,
                    structuralType);

            // Regenerates so the new instance's connector coordinate systems are valid before they
            // are read.
            uiDoc.Document.Regenerate();

            if (newFamilyInstance == null) return null;

            // connectorBased
            Connector connectorBased = null;
            Transform connectorBasedLast = null;
            // The new family's first connector is taken as the one to align with the old
            // connector.
            foreach (Connector connector in newFamilyInstance.MEPModel.ConnectorManager.Connectors)
            {
                connectorBasedLast = connector.CoordinateSystem;
                connectorBased = connector;
                break;
            }

            if (connectorBasedLast == null || connectorBased == null) return null;

            // Old frame times the inverse of the new frame is the transform that carries the new
            // connector's frame onto the old one; only its rotation is used below.
            var trafoOuter = connectorAlignedLast * connectorBasedLast.Inverse;
            // The two moves together translate by old origin minus new origin. Example: new
            // connector at (1,0,0), old at (4,2,0) gives a net move of (3,2,0), putting the new
            // connector on the old spot.
            newFamilyInstance.Location.Move(-connectorBasedLast.Origin);
            newFamilyInstance.Location.Move(connectorAlignedLast.Origin);
            // Extracts the rotation part of trafoOuter for the rotate call.
            var rotNeeded = Transformations.getAbsoluteRotation(trafoOuter);

            // Rotates about the old connector origin, so the connector point just reached stays
            // fixed while the body turns.
            Transformations.rotate(newFamilyInstance, rotNeeded, connectorAlignedLast.Origin, uiDoc.Document);

            // Regenerates so connectorBased.CoordinateSystem reflects the rotation before the
            // correction reads its Z axis.
            uiDoc.Document.Regenerate();

            // The rotation above turns the new connector's frame onto the old one; a tilt that
            // rounding leaves between the Z axes is realigned about the connector before connecting.
            correctRotationIfNecessary(uiDoc, connectorBased, connectorAlignedLast, newFamilyInstance);

            // Restores the connection that the deletion removed, joining the neighbour's connector
            // to the new one.
            connectorAligned.ConnectTo(connectorBased);

            return newFamilyInstance;
        }

        /// <summary>
        /// Fallback for instances whose connectors are neither a single used one nor a used
        /// opposing pair; it copies location and rotation and makes no connections.
        /// </summary>
        private static FamilyInstance replacePipeOrDuctAccessoryWithTooManyOrNoConnectors(
            FamilyInstance familyInstanceToBeReplaced, FamilySymbol familySymbolToReplace, UIDocument uiDoc)
        {
            if (familyInstanceToBeReplaced == null) return null;

            // Rememeber
            var structuralType = familyInstanceToBeReplaced.StructuralType;
            // Level and structural type are captured before deletion for the NewFamilyInstance
            // call.
            var levelId = familyInstanceToBeReplaced.LevelId;
            ElementId systemTypeId = null;
            if (systemTypeId == null)
                systemTypeId = familyInstanceToBeReplaced.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM)
                    ?.AsElementId();
            // The piping system type parameter is tried first and the duct system type parameter
            // only when that yields nothing.
            if (systemTypeId == null)
                systemTypeId = familyInstanceToBeReplaced.get_Parameter(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM)
                    ?.AsElementId();

            // Position and rotation are captured before the delete; rotLast is reapplied to the
            // new instance after it is created.
            var offsetLast = Transformations.getAbsolutePosition(familyInstanceToBeReplaced);
            var rotLast = Transformations.getAbsoluteRotation(familyInstanceToBeReplaced);
            uiDoc.Document.Delete(familyInstanceToBeReplaced.Id);

            // Regenerates so the deletion is reflected before the new instance is placed.
            uiDoc.Document.Regenerate();

            familySymbolToReplace.Activate();

            FamilyInstance newFamilyInstance = null;
            // -1 is the invalid element id, so an unlevelled instance is recreated with the
            // overload that takes no level.
            if (levelId.IntegerValue == -1)
                newFamilyInstance = uiDoc.Document.Create.NewFamilyInstance(offsetLast, familySymbolToReplace,
                    structuralType);
            else
                newFamilyInstance = uiDoc.Document.Create.NewFamilyInstance(offsetLast, familySymbolToReplace,
                    uiDoc.Document.GetElement(levelId) as Level,
                    structuralType);

            uiDoc.Document.Regenerate();

            if (newFamilyInstance == null) return null;
            // Gives the new instance the same absolute rotation the old one had.
            Transformations.setAbsoluteRotation(newFamilyInstance, rotLast, uiDoc.Document);

            // Commits the work so far and restarts the transaction; a false result throws, with
            // the new instance already created.
            if (!TransactionManager.getTransaction(uiDoc.Document, "", false).forceCommitAndRestart())
                throw new Exception("Cannot submit");
            return newFamilyInstance;
        }

        /// <summary>
        /// Handles an accessory sitting inline between two opposing connectors, rebuilding the run
        /// between the outer connectors found by traversal.
        /// </summary>
        private static FamilyInstance replacePipeOrDuctAccessoryWithTwoOpposingConnectors(
            FamilyInstance familyInstanceToBeReplaced,
            FamilySymbol familySymbolToReplace, UIDocument uiDoc)
        {
            // Five rules share one traversal started from the old instance; the two
            // TRGetOutmostPhysicalConnectors instances differ only in their flag, and their
            // results are read below as the inner (true) and outline (false) connector pairs.
            var rvTraver = new RevitTraversion();
            var trCancelOnCurves = new TRCancelOnCurves();
            var trGetElementIds = new TRGetElementIds();
            var trCancelOnFamilyInstances = new TRCancelOnFamilyInstances(true);
            var trGetOutmostPhysicalConnectorsFirst = new TRGetOutmostPhysicalConnectors(true);
            var trGetOutmostPhysicalConnectorsSecond = new TRGetOutmostPhysicalConnectors(false);
            
            rvTraver.addRule(trGetElementIds);
            rvTraver.addRule(trCancelOnCurves);
            rvTraver.addRule(trCancelOnFamilyInstances);
            rvTraver.addRule(trGetOutmostPhysicalConnectorsFirst);
            rvTraver.addRule(trGetOutmostPhysicalConnectorsSecond);

            // All rule objects are read after this single traverse call, so the traversal must
            // finish before any result is used.
            rvTraver.traverse(familyInstanceToBeReplaced);

            // Get removable ElementIds
            List<ElementId> listIdsToDelete = trGetElementIds.getResultList();

            // Selects the collected elements so the user sees what will be removed; the same list
            // is deleted further down.
            uiDoc.Selection.SetElementIds(listIdsToDelete);

            Connector outlineConnectorFirst = null;
            Connector outlineConnectorSecond = null;

            // Get outlineConnector Indexes due to the XYZ comparison
            var iInt = 0;
            // Takes the first two connectors from the false-flag rule as the outline pair; further
            // connectors are ignored and missing ones stay null.
            foreach (var connector in trGetOutmostPhysicalConnectorsSecond.getConnectors())
            {
                if (iInt == 0)
                    outlineConnectorFirst = connector;
                if (iInt == 1)
                    outlineConnectorSecond = connector;
                iInt++;
            }

            Connector connectorInnerFirst = null;
            Connector connectorInnerSecond = null;
            iInt = 0;
            // Takes the first two connectors from the true-flag rule as the inner pair, with the
            // same rules.
            foreach (var connector in trGetOutmostPhysicalConnectorsFirst.getConnectors())
            {
                if (iInt == 0)
                    connectorInnerFirst = connector;
                if (iInt == 1)
                    connectorInnerSecond = connector;
                iInt++;
            }


            // Get outlineConnector Indexes due to the XYZ comparison
            if (((outlineConnectorFirst != null) && (connectorInnerSecond != null) &&
                 outlineConnectorFirst.CoordinateSystem.Origin.IsAlmostEqualTo(
                     connectorInnerSecond.CoordinateSystem.Origin))
                || ((outlineConnectorSecond != null) && (connectorInnerFirst != null) &&
                    outlineConnectorSecond.CoordinateSystem.Origin.IsAlmostEqualTo(
                        connectorInnerFirst.CoordinateSystem.Origin)))
            {
                var temp = connectorInnerFirst;
                connectorInnerFirst = connectorInnerSecond;
                connectorInnerSecond = temp;
            }


            // Get oldConnectorPosition
            var originLastConnectorFirst = outlineConnectorFirst.CoordinateSystem.Origin;
            var originLastConnectorSecond = outlineConnectorSecond.CoordinateSystem.Origin;

            Connector lastConnectorFirst = null;
            Connector lastConnectorSecond = null;
            // Get outlineConnector Indexes due to the XYZ comparison
            getOrderedOpposingConnectors(familyInstanceToBeReplaced.MEPModel.ConnectorManager.Connectors,
                out lastConnectorFirst, out lastConnectorSecond, originLastConnectorFirst,
                originLastConnectorSecond);
            // Nothing has been deleted yet, so returning here leaves the model unchanged.
            if ((lastConnectorFirst == null) || (lastConnectorSecond == null)) return null;


            // Compares each inner connector's X axis with the matching old connector; the flags
            // are applied to any ducts created at the end.
            var widthAndHeightMustBeSwitchedFirst = widthAndHeightMustBeSwitched(connectorInnerFirst,
                lastConnectorFirst);
            var widthAndHeightMustBeSwitchedSecond = widthAndHeightMustBeSwitched(connectorInnerSecond,
                lastConnectorSecond);

            var eFlowDirection0 = lastConnectorFirst.AssignedFlowDirection;

            var eFlowDirection1 = lastConnectorSecond.AssignedFlowDirection;

            var bIsBidirectional = false;
            // The old flow direction is taken from the assigned directions of the ordered old
            // connectors and is the target of the rotation applied later.
            var flowDirectionVector = getFlowDirectionVector(lastConnectorFirst.CoordinateSystem.Origin,
                lastConnectorSecond.CoordinateSystem.Origin, eFlowDirection0, eFlowDirection1, out bIsBidirectional);

            var levelId = familyInstanceToBeReplaced.LevelId;
            var structuralType = familyInstanceToBeReplaced.StructuralType;

            // Each side's curve type and connection kind come from a one-direction search from
            // that old connector.
            var curveTypeIdFirstConnector =
                getCurveTypeOfConnectedPipeOrDuct(lastConnectorFirst, out var eConnectionTypeFirstConnector)
                    ?.Id;
            var curveTypeIdSecondConnector =
                getCurveTypeOfConnectedPipeOrDuct(lastConnectorSecond, out var eConnectionTypeSecondConnector)
                    ?.Id;

            var eConnectionTypeForAll = eConnectionTypeFirstConnector;

            // A side where no pipe or duct was found borrows the kind of the other side. Example:
            // first side ePipe, second eUndefined gives both ePipe.
            if ((eConnectionTypeFirstConnector == EConnectionType.eUndefined)
                && (eConnectionTypeSecondConnector != EConnectionType.eUndefined))
                eConnectionTypeFirstConnector = eConnectionTypeSecondConnector;

            if ((eConnectionTypeSecondConnector == EConnectionType.eUndefined)
                && (eConnectionTypeFirstConnector != EConnectionType.eUndefined))
                eConnectionTypeSecondConnector = eConnectionTypeFirstConnector;


            // Type ids are filled the same way, so one found type serves both gaps; if neither
            // side found one, no segments are created.
            if (curveTypeIdFirstConnector == null)
                curveTypeIdFirstConnector = curveTypeIdSecondConnector;
            if (curveTypeIdSecondConnector == null)
                curveTypeIdSecondConnector = curveTypeIdFirstConnector;

            // The midpoint of the old connector pair is the insertion point of the new instance.
            var centerPoint = (lastConnectorFirst.CoordinateSystem.Origin +
                               lastConnectorSecond.CoordinateSystem.Origin) / 2.0;

            // Get repeated data and workaround
            inspectPipeAccessory(familySymbolToReplace, uiDoc, out var flowDirectionVector2,
                out var pointBetweenOpposingConnectors, out var bIsBidirectional2);

            // pointBetweenOpposingConnectors stays null when the family cannot be edited, lacks an
            // opposing pair, or its start connector has no In, Out or Bidirectional flow; throwing
            // here happens before any deletion.
            if (pointBetweenOpposingConnectors == null)
                throw new NoOpposingConnectorsException();

            // Skips ids that no longer resolve to an element by the time of their turn in the
            // loop.
            foreach (var elementId in listIdsToDelete)
                if (uiDoc.Document.GetElement(elementId) != null)
                    uiDoc.Document.Delete(elementId);

            familySymbolToReplace.Activate();

            FamilyInstance newFamilyInstance = null;
            // -1 is the invalid element id; an unlevelled original gives an unlevelled new
            // instance.
            if (levelId.IntegerValue == -1)
                newFamilyInstance = uiDoc.Document.Create.NewFamilyInstance(centerPoint, familySymbolToReplace,
                    structuralType);
            else
                newFamilyInstance = uiDoc.Document.Create.NewFamilyInstance(centerPoint, familySymbolToReplace,
                    uiDoc.Document.GetElement(levelId) as Level, structuralType);

            // Commits so the new instance's transform can be read.
            if (!TransactionManager.getTransaction(uiDoc.Document, "", false).forceCommitAndRestart())
                throw new Exception("Cannot submit");

            // The instance origin right after placement equals centerPoint, and it is the pivot
            // for the rotation below.
            var insertionPoint = newFamilyInstance.GetTotalTransform().Origin;
            // pointBetweenOpposingConnectors is in family coordinates, so moving by its negative
            // puts the family's connector midpoint on the insertion point. Example: centerPoint
            // (10,0,0) and family midpoint (0.5,0,0) move the origin to (9.5,0,0), placing the
            // midpoint at (10,0,0).
            newFamilyInstance.Location.Move(-pointBetweenOpposingConnectors);

            // Rotates from the family's own flow vector to the old run's flow vector. Example:
            // family flowing along +X and old run along +Y gives a 90 degree turn about Z, applied
            // around the insertion point so the midpoint stays put.
            var transformRotateDirectionToDirection = Transformations.fromVectorToVector(flowDirectionVector2,
                flowDirectionVector);
            Transformations.rotate(newFamilyInstance, transformRotateDirectionToDirection, insertionPoint, uiDoc.Document);

            // Commits so the new connectors report their rotated positions.
            if (!TransactionManager.getTransaction(uiDoc.Document, "", false).forceCommitAndRestart())
                throw new Exception("Cannot submit");

            // Get the new connectors
            Connector newConnectorFirst = null;
            Connector newConnectorSecond = null;
            // Orders the new connectors against the same old outline origins, so first and second
            // match the old sides.
            getOrderedOpposingConnectors(newFamilyInstance.MEPModel.ConnectorManager.Connectors,
                out newConnectorFirst,
                out newConnectorSecond, originLastConnectorFirst,
                originLastConnectorSecond);
            if ((newConnectorFirst == null) || (newConnectorSecond == null))
                throw new Exception(
                    i18n.__TR("Die neue Familie hat keine in Linie verlaufenden Anschlüsse oder diese sind falsch ausgerichtet."));


            // Gap threshold in Revit internal length units (feet); gaps of 0.02 or less are left
            // unbridged.
            var shortestSegment = 0.02;
            Duct duct = null;
            Duct duct2 = null;
            // First side, in priority order: join the inner connector to the new connector when
            // both exist and are further apart than the threshold; otherwise draw from the new
            // connector to the old outline position. Pipe or Duct is chosen by the connection
            // kind; created ducts are kept for the width and height swap.
            if ((connectorInnerFirst != null)
                && (connectorInnerFirst.Origin.DistanceTo(newConnectorFirst.Origin) > shortestSegment)
                && curveTypeIdFirstConnector != null && eConnectionTypeFirstConnector == EConnectionType.ePipe)
                Pipe.Create(uiDoc.Document, curveTypeIdFirstConnector, levelId, connectorInnerFirst,
                    newConnectorFirst);
            else if ((connectorInnerFirst != null)
                     && (connectorInnerFirst.Origin.DistanceTo(newConnectorFirst.Origin) > shortestSegment)
                     && curveTypeIdFirstConnector != null && eConnectionTypeFirstConnector == EConnectionType.eDuct)
                duct = Duct.Create(uiDoc.Document, curveTypeIdFirstConnector, levelId, connectorInnerFirst,
                    newConnectorFirst);
            else if ((newConnectorFirst.Origin.DistanceTo(originLastConnectorFirst) > shortestSegment)
                     && curveTypeIdFirstConnector != null &&
                     eConnectionTypeFirstConnector == EConnectionType.ePipe)
                Pipe.Create(uiDoc.Document, curveTypeIdFirstConnector, levelId, newConnectorFirst,
                    originLastConnectorFirst);

            else if ((newConnectorFirst.Origin.DistanceTo(originLastConnectorFirst) > shortestSegment)
                     && curveTypeIdFirstConnector != null &&
                     eConnectionTypeFirstConnector == EConnectionType.eDuct)
                duct = Duct.Create(uiDoc.Document, curveTypeIdFirstConnector, levelId, newConnectorFirst,
                    originLastConnectorFirst);


            // Second side, with the same priority and threshold as the first.
            if ((connectorInnerSecond != null)
                && (connectorInnerSecond.Origin.DistanceTo(newConnectorSecond.Origin) > shortestSegment)
                && curveTypeIdSecondConnector != null && eConnectionTypeSecondConnector == EConnectionType.ePipe)
                Pipe.Create(uiDoc.Document, curveTypeIdSecondConnector, levelId, connectorInnerSecond,
                    newConnectorSecond);
            else if ((connectorInnerSecond != null)
                     && (connectorInnerSecond.Origin.DistanceTo(newConnectorSecond.Origin) > shortestSegment)
                     && curveTypeIdSecondConnector != null &&
                     eConnectionTypeSecondConnector == EConnectionType.eDuct)
                duct2 = Duct.Create(uiDoc.Document, curveTypeIdSecondConnector, levelId, connectorInnerSecond,
                    newConnectorSecond);
            else if ((newConnectorSecond.Origin.DistanceTo(originLastConnectorSecond) > shortestSegment)
                     && curveTypeIdSecondConnector != null &&
                     eConnectionTypeSecondConnector == EConnectionType.ePipe)
                Pipe.Create(uiDoc.Document, curveTypeIdSecondConnector, levelId, newConnectorSecond,
                    originLastConnectorSecond);
            else if ((newConnectorSecond.Origin.DistanceTo(originLastConnectorSecond) > shortestSegment)
                     && curveTypeIdSecondConnector != null &&
                     eConnectionTypeSecondConnector == EConnectionType.eDuct)
                duct2 = Duct.Create(uiDoc.Document, curveTypeIdSecondConnector, levelId, newConnectorSecond,
                    originLastConnectorSecond);


            // Only newly created ducts are adjusted, and only where the inner connector's X axis
            // was not parallel to the old accessory connector's.
            if ((duct != null) && widthAndHeightMustBeSwitchedFirst)
                switchWidthAndHeight(duct);
            if ((duct2 != null) && widthAndHeightMustBeSwitchedSecond)
                switchWidthAndHeight(duct2);

            return newFamilyInstance;
        }

        /// <summary>
        /// Runs two traversals from the connector's owner, one collecting the first Pipe and one
        /// the first Duct, each limited to this connector's direction; a found pipe wins over a
        /// found duct and neither gives eUndefined with null.
        /// </summary>
        private static MEPCurveType getCurveTypeOfConnectedPipeOrDuct(Connector connector,
            out EConnectionType eConnectionType)
        {
            var rvTraver = new RevitTraversion();
            var trGetPipes = new TRGetFirstElementOfType(typeof(Pipe));
            rvTraver.addRule(new TRCancelOnCurves());
            rvTraver.addRule(new TRCancelOnFamilyInstances(true));
            rvTraver.addRule(new TROnlyGoInOneDirection(connector));
            rvTraver.addRule(trGetPipes);
            rvTraver.traverse(connector.Owner);

            var rvTraver2 = new RevitTraversion();
            var trGetDucts = new TRGetFirstElementOfType(typeof(Duct));
            rvTraver2.addRule(new TRCancelOnCurves());
            rvTraver2.addRule(new TRCancelOnFamilyInstances(true));
            rvTraver2.addRule(new TROnlyGoInOneDirection(connector));
            rvTraver2.addRule(trGetDucts);
            rvTraver2.traverse(connector.Owner);

            var pipe = trGetPipes.getElement() as Pipe;
            var duct = trGetDucts.getElement() as Duct;

            if (pipe != null)
            {
                eConnectionType = EConnectionType.ePipe;
                return pipe.PipeType;
            }

            if (duct != null)
            {
                eConnectionType = EConnectionType.eDuct;
                return duct.DuctType;
            }

            eConnectionType = EConnectionType.eUndefined;
            return null;
        }

        /// <summary>
        /// Example: connector 1 In at (0,0,0) and connector 2 Out at (2,0,0) give (2,0,0), pointing
        /// from 1 to 2. If 2 is In (and 1 is not) or 1 is Out (and 2 is not), the vector points
        /// from 2 to 1. Both In, both Out or both Bidirectional fall through, set the flag and
        /// return 1 to 2.
        /// </summary>
        private static XYZ getFlowDirectionVector(XYZ originConnector1, XYZ originConnector2,
            FlowDirectionType flowDirectionType1, FlowDirectionType flowDirectionType2, out bool bIsBidirectional)
        {
            bIsBidirectional = false;
            if (((flowDirectionType1 == FlowDirectionType.In) && (flowDirectionType2 != FlowDirectionType.In))
                || ((flowDirectionType2 == FlowDirectionType.Out) && (flowDirectionType1 != FlowDirectionType.Out)))
                return originConnector2 - originConnector1;
            if (((flowDirectionType2 == FlowDirectionType.In) && (flowDirectionType1 != FlowDirectionType.In))
                || ((flowDirectionType1 == FlowDirectionType.Out) && (flowDirectionType2 != FlowDirectionType.Out)))
                return originConnector1 - originConnector2;
            bIsBidirectional = true;
            return originConnector2 - originConnector1;
        }


        /// <summary>
        /// Uses only the first opposing group; with no group or fewer than two members both outputs
        /// stay null.
        /// </summary>
        private static void getOrderedOpposingConnectors(ConnectorSet connectors, out Connector connector1,
            out Connector connector2, XYZ connectorToAlignTo1, XYZ connectorToAlignTo2)
        {
            connector1 = null;
            connector2 = null;
            ConnectorSet connectorsWithWrongOrientation;
            var sPossibleConnectors =
                ConnectorUtils.getOpposingConnectors(connectors, out connectorsWithWrongOrientation);
            if (sPossibleConnectors.Count <= 0) return;

            var sOpposingConnectors = sPossibleConnectors.ElementAt(0);
            if (sOpposingConnectors.Cast<Connector>().Count() <= 1) return;

            connector1 = sOpposingConnectors.Cast<Connector>().ElementAt(0);
            connector2 = sOpposingConnectors.Cast<Connector>().ElementAt(1);

            // Swaps when the crossed pairing is closer in total. Example: connectors at (0,0,0)
            // and (4,0,0) with targets (4,0,0) and (0,0,0) give a straight sum of 8 and a crossed
            // sum of 0, so they swap.
            if ((connector1.CoordinateSystem.Origin.DistanceTo(connectorToAlignTo1) +
                 connector2.CoordinateSystem.Origin.DistanceTo(connectorToAlignTo2))
                > (connector2.CoordinateSystem.Origin.DistanceTo(connectorToAlignTo1) +
                   connector1.CoordinateSystem.Origin.DistanceTo(connectorToAlignTo2)))
            {
                var connectorTemp = connector1;
                connector1 = connector2;
                connector2 = connectorTemp;
            }
        }

        /// <summary>
        ///     Returns the flow direction vector of a pipe accessory and a point between the two opposing connectors (which is the
        ///     origin of the CoordinateSystem), and a boolean which indicates if the pipe accessory is bidirectional
        /// </summary>
        /// <param name="familySymbol"></param>
        /// <param name="uiDoc"></param>
        /// <param name="flowDirectionVector"></param>
        /// <param name="pointBetweenOpposingConnectors"></param>
        /// <param name="bIsBidirectional"></param>
        private static void inspectPipeAccessory(FamilySymbol familySymbol, UIDocument uiDoc,
            out XYZ flowDirectionVector, out XYZ pointBetweenOpposingConnectors, out bool bIsBidirectional)
        {
            // Outputs start null and stay null on every early return, which the caller treats as
            // no usable pair.
            flowDirectionVector = null;
            pointBetweenOpposingConnectors = null;
            bIsBidirectional = false;

            // Revit does not allow EditFamily while the document has an open transaction; the
            // family is opened and closed within this using scope.
            using (new LinTransactionInterruptor(uiDoc.Document))
            {
                // A non-editable family leaves all outputs at their defaults.
                if (!familySymbol.Family.IsEditable) return;

                List<ConnectorElement> singleLeftOvers;
                // The family is opened as a separate document whose ConnectorElements are in
                // family coordinates.
                var familyDocument = uiDoc.Document.EditFamily(familySymbol.Family);
                var sOpposingConnectors =
                    ConnectorUtils.getOpposingConnectorElements(
                        new List<ConnectorElement>(
                            new FilteredElementCollector(familyDocument)
                                .OfClass(typeof(ConnectorElement)).Cast<ConnectorElement>()), out singleLeftOvers);

                // The family document is closed unsaved before returning when there is no pair of
                // at least two connectors.
                if ((sOpposingConnectors.Count < 1) || (sOpposingConnectors.ElementAt(0).Count < 2))
                {
                    familyDocument.Close(false);
                    return;
                }

                var connectorStart = sOpposingConnectors.ElementAt(0).ElementAt(0);
                var connectorEnd = sOpposingConnectors.ElementAt(0).ElementAt(1);

                var connectorStartPoint = connectorStart.CoordinateSystem.Origin;
                var connectorEndPoint = connectorEnd.CoordinateSystem.Origin;

                // The duct flow direction parameter is tried first and the pipe parameter only
                // when the duct one yields null.
                var eFlowDirectionStart = connectorStart.get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM)
                    ?.AsInteger();
                var eFlowDirectionEnd = connectorEnd.get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM)
                    ?.AsInteger();

                if (eFlowDirectionStart == null)
                    eFlowDirectionStart = connectorStart
                        .get_Parameter(BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM)?.AsInteger();
                if (eFlowDirectionEnd == null)
                    eFlowDirectionEnd = connectorEnd.get_Parameter(BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM)
                        ?.AsInteger();
                // The family document was opened for reading only and is closed unsaved.
                familyDocument.Close(false);

                // Only the start connector's value is tested; any other value, including null,
                // leaves the outputs null.
                if ((eFlowDirectionStart == (int) FlowDirectionType.In) ||
                    (eFlowDirectionStart == (int) FlowDirectionType.Out) ||
                    (eFlowDirectionStart == (int) FlowDirectionType.Bidirectional))
                {
                    flowDirectionVector = getFlowDirectionVector(connectorStartPoint, connectorEndPoint,
                        (FlowDirectionType) eFlowDirectionStart, (FlowDirectionType) eFlowDirectionEnd,
                        out bIsBidirectional);
                    // The midpoint is in family coordinates; the caller subtracts it from the
                    // placed instance's location.
                    pointBetweenOpposingConnectors = (connectorStartPoint + connectorEndPoint) / 2.0;
                    return;
                }
            }
        }

        /// <summary>
        ///     Corrects the orientation of the new mechanical equipment if necessary
        /// </summary>
        ///  <param name="uiDoc"></param>
        ///  <param name="newConnector"></param>
        ///  <param name="oldConnectorTransform"></param>
        ///  <param name="newFamilyInstance"></param>
        private static void correctRotationIfNecessary(UIDocument uiDoc, Connector newConnector,
            Transform oldConnectorTransform,
            FamilyInstance newFamilyInstance)
        {
            // Angle between the new and old connector Z axes; when it is zero nothing is rotated.
            var rotAngle = newConnector.CoordinateSystem.BasisZ.AngleTo(oldConnectorTransform.BasisZ);
            var crossBasisZ = newConnector.CoordinateSystem.BasisZ.CrossProduct(oldConnectorTransform.BasisZ).Normalize();
            if (rotAngle > 0)
            {
                var rotAngleGood = rotAngle;
                // The normalized cross product of the Z axes is the turn axis; the angle stays
                // positive when it matches the old Y axis and is negated otherwise, since the
                // rotation axis below runs along the connector's Y axis.
                if (!crossBasisZ.IsAlmostEqualTo(oldConnectorTransform.BasisY)) rotAngleGood = rotAngleGood * -1.0;
                rotateNewFamilyLocally(uiDoc.Document, newConnector, newFamilyInstance, rotAngleGood);
                uiDoc.Document.Regenerate();
            }
        }

        /// <summary>
        /// Rotates the instance about a unit-length line through the connector origin along its Y
        /// axis; returns false for null input or a missing frame, and on an exception shows the
        /// message and returns false.
        /// </summary>
        private static bool rotateNewFamilyLocally(Document document, Connector connector, FamilyInstance familyInstance,
            double angle, bool bUseTransaction = false)
        {
            if ((document == null) || (connector == null) || (familyInstance == null)) return false;

            try
            {
                var lastCoordinateSystem = connector.CoordinateSystem;
                if (lastCoordinateSystem == null) return false;

                var basisY = lastCoordinateSystem.BasisY;


                // With bUseTransaction the rotation runs in its own committed transaction;
                // correctRotationIfNecessary passes the default false and relies on the caller's
                // transaction.
                if (bUseTransaction)
                    using (var t = TransactionManager.getTransaction(document, "Rotation"))
                    {
                        var locat = Line.CreateBound(connector.Origin, connector.Origin + basisY);

                        familyInstance.Location.Rotate(locat, angle);
                        t.commit();
                    }
                else
                {
                    var locat = Line.CreateBound(connector.Origin, connector.Origin + basisY);

                    familyInstance.Location.Rotate(locat, angle);
                }

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return false;
        }


        /// <summary>
        ///     Switches the width and height of a duct (if possible)
        /// </summary>
        ///  <param name="duct"></param>
        private static void switchWidthAndHeight(Duct duct)
        {
            // Both values are read before either is written, so neither is lost. Example: width
            // 0.5 and height 0.25 become width 0.25 and height 0.5.
            if (duct == null) return;

            try
            {
                var width = duct.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM);
                // Either parameter missing or not stored as a double leaves the duct untouched.
                if ((width == null) || (width.StorageType != StorageType.Double)) return;

                var height = duct.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM);
                if ((height == null) || (height.StorageType != StorageType.Double)) return;

                var newHeight = width.AsDouble();
                var newWidth = height.AsDouble();

                width.Set(newWidth);
                height.Set(newHeight);
            }
            catch (Exception e)
            {
                // Errors from reading or setting the parameters are shown to the user rather than
                // thrown.
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        ///     Compares the connectors (both have to be non-null) of a mech accessory and a duct and returns true if duct dimensions
        ///     have to be switched
        /// </summary>
        ///  <param name="ductConnector"></param>
        ///  <param name="oldAccessoryConnector"></param>
        /// <returns>true if the width and height must be switched for the duct, else false (also if params are invalid)</returns>
        private static bool widthAndHeightMustBeSwitched(Connector ductConnector, Connector oldAccessoryConnector)
        {
            // Either connector null gives false, so no swap is made.
            if ((ductConnector == null) || (oldAccessoryConnector == null)) return false;

            // Returns true when the two X axes are not parallel (in either direction); a dot
            // product within 1e-6 of 1 or -1 counts as parallel.
            if (Math.Abs(
                    ductConnector.CoordinateSystem.BasisX.DotProduct(
                        oldAccessoryConnector.CoordinateSystem.BasisX)) < 1 - 1e-6) return true;
            // Example: X axes (1,0,0) and (0,1,0) give a dot product of 0, so true; (1,0,0) and
            // (-1,0,0) give an absolute value of 1, so false.
            return false;
        }
    }
}
