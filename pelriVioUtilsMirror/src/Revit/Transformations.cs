/*
 * Converts Revit transforms into three fixed-axis angles and uses those angles to move and turn
 * instances in a document. getAbsoluteRotation reads X, Y and Z angles from a transform's basis
 * vectors. The rotate overloads, setAbsoluteRotation and transform apply angles in the same way:
 * they shift the instance's location so the pivot sits at the origin, turn it about the global X,
 * Y and Z axes in that order, and shift it back. Every editing method wraps its work in a
 * transaction from TransactionManager.getTransaction, and these calls nest when one method calls
 * another. fromVectorToVector builds a rotation that takes one direction onto another, and
 * WorksharingExtensions decides whether an element may be edited.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using pelriVio.UtilsMirror.Common;

namespace pelriVio.UtilsMirror.Revit
{
    /// <summary>
    /// Angles are always rotations about fixed global axes, applied X first, then Y, then Z.
    /// getAbsoluteRotation and every rotate method share this order, so a decomposed rotation can
    /// be replayed.
    /// </summary>
    public static class Transformations
    {
        /// <summary>
        /// Mutable holder for three angles in radians. An angle that is exactly zero means that
        /// axis is skipped when the rotation is applied.
        /// </summary>
        public class Rotation
        {
            public double rotationOverXAxis;
            public double rotationOverYAxis;
            public double rotationOverZAxis;

            public override string ToString()
            {
                return string.Format("Rotation (in radians): {0}, {1}, {2}\r\n"
                                     , rotationOverXAxis, rotationOverYAxis, rotationOverZAxis);
            }

            /// <summary>
            /// The rotation is "tidened", by doing the tasks:
            /// 1) every angle close to 0 is set to exatly 0
            /// 2) if all 3 main-axis-rotations are not 0 then the rotation is simplified (for example: reduced to 2 main-axis-rotations)
            /// by doing the following: the transformation is written as a concatenation of 3 transformations,
            /// then this Transformation is decomposed again into the 3 rotations, but with less amount of angles
            /// </summary>
            public void simplify()
            {
                // The three angles are rebuilt into one transform and decomposed again, so any
                // angle set that gives the same orientation collapses to the form
                // getAbsoluteRotation produces.
                Autodesk.Revit.DB.Transform transform = default(Autodesk.Revit.DB.Transform);
                Autodesk.Revit.DB.Transform rotationXTransform = Autodesk.Revit.DB.Transform
                    .CreateRotation(XYZ.BasisX, rotationOverXAxis);
                Autodesk.Revit.DB.Transform rotationYTransform = Autodesk.Revit.DB.Transform
                    .CreateRotation(XYZ.BasisY, rotationOverYAxis);
                Autodesk.Revit.DB.Transform rotationZTransform = Autodesk.Revit.DB.Transform
                    .CreateRotation(XYZ.BasisZ, rotationOverZAxis);
                // Revit applies the right-hand factor first, so this product turns about X, then
                // Y, then Z. Example: X = π, Y = π, Z = 0 gives the same matrix as a half turn
                // about Z alone.
                transform = rotationZTransform * rotationYTransform * rotationXTransform;
                // For the example above, the decomposition returns X and Y near 0 and a Z angle of
                // magnitude π.
                Rotation reducedRotation = Transformations.getAbsoluteRotation(transform);
                rotationOverXAxis = reducedRotation.rotationOverXAxis;
                rotationOverYAxis = reducedRotation.rotationOverYAxis;
                rotationOverZAxis = reducedRotation.rotationOverZAxis;


                // Zeroing runs after the decomposition because the matrix round trip leaves tiny
                // values such as 1e-16 where zeros were meant. Axes zeroed here are then skipped
                // by the rotate methods.
                if (Math.Abs(rotationOverXAxis) < 1e-6)
                {
                    rotationOverXAxis = 0;
                }
                if (Math.Abs(rotationOverYAxis) < 1e-6)
                {
                    rotationOverYAxis = 0;
                }
                if (Math.Abs(rotationOverZAxis) < 1e-6)
                {
                    rotationOverZAxis = 0;
                }
            }

        }

        /// <summary>
        /// Reads the angles of a rotation Rz·Ry·Rx from its basis columns. BasisX is (cosZ·cosY,
        /// sinZ·cosY, −sinY), so Z comes from its first two entries. The origin is not read.
        /// Example: a 90° turn about Z has BasisX (0,1,0), which gives Z = π/2, Y = 0 and X = 0.
        /// </summary>
        public static Rotation getAbsoluteRotation(this Autodesk.Revit.DB.Transform
                                                       transform)
        {

            double c11 = transform.BasisX.X, c12 = transform.BasisX.Y, c13 = transform.BasisX.Z;
            double c21 = transform.BasisY.X, c22 = transform.BasisY.Y, c23 = transform.BasisY.Z;
            double c31 = transform.BasisZ.X, c32 = transform.BasisZ.Y, c33 = transform.BasisZ.Z;
            // tmp is |cos Y|. When it nears 0, Y is ±π/2, and X and Z then turn about the same
            // axis and cannot be told apart.
            double tmp = Math.Sqrt(c11 * c11 + c12 * c12);
            bool singular = tmp < 1e-6; // if tmp is almost 0
            Rotation rotation = new Rotation();
            if (!singular)
            {
                // BasisY.Z and BasisZ.Z are cosY·sinX and cosY·cosX, so their atan2 gives X.
                rotation.rotationOverXAxis = Math.Atan2(c23, c33); // x
                rotation.rotationOverYAxis = Math.Atan2(-c13, tmp); // y
                rotation.rotationOverZAxis = Math.Atan2(c12, c11); // z
            }
            else
            {
                // In the singular case Z is fixed at 0 and the whole turn about the shared axis is
                // put into X. X is read from BasisZ.Y = −sinX and BasisY.Y = cosX.
                rotation.rotationOverXAxis = Math.Atan2(-c32, c22); // x
                rotation.rotationOverYAxis = Math.Atan2(-c13, tmp); // y
                rotation.rotationOverZAxis = 0; // z
            }
            return rotation;
        }

        /// <summary>
        /// Same and opposite directions both count as parallel, because the absolute value of the
        /// normalized dot product is compared with 1 within 1e-6.
        /// </summary>
        private static bool areVectorsParallel(XYZ v1, XYZ v2)
        {
            return Math.Abs(Math.Abs(v1.Normalize().DotProduct(v2.Normalize())) - 1) < 1e-6;
        }

        /// <summary>
        /// Applies a transform as a relative change. Its rotation part turns the instance about the
        /// instance's own position, and the instance is then shifted by the transform's origin
        /// rather than placed at it.
        /// </summary>
        public static void transform(Instance instance, Transform transform, Autodesk.Revit.DB.Document doc)
        {
            using (var t = pelriVio.UtilsMirror.Revit.TransactionHandling.TransactionManager.getTransaction(doc, i18n._TR("Transformiere"), true))
            {
                XYZ posFromTransform = getAbsolutePosition(transform);
                pelriVio.UtilsMirror.Revit.Transformations.Rotation rotFromTransform =
                    getAbsoluteRotation(transform);
                rotate(instance, rotFromTransform, doc, true);
                // Location.Move adds the vector to the current location, so the origin acts as an
                // offset.
                instance.Location.Move(posFromTransform);

                t.commit(false);
            }
        }

        /// <summary>
        /// samples the transformation and calculates the absolute rotation (in radians)
        /// </summary>
        /// <param name="instance"> AbsoluteRotation is calculated for this given instance
        /// </param>
        /// <returns></returns>
        public static Rotation getAbsoluteRotation(Instance instance)
        {
            // The angles come from the instance's total transform, so they are measured against
            // the global axes.
            Autodesk.Revit.DB.Transform transform = instance.GetTotalTransform();
            return getAbsoluteRotation(transform);
        }

        /// <summary>
        /// uses the way of calculating the absolute rotation to
        /// </summary>
        /// <param name="instance"> calculate the old absolute rotation for the given instance</param>
        /// <param name="rotationNew"> then gets removed, and the rotationNew gets applied</param>
        /// <param name="document"></param>
        public static void setAbsoluteRotation(this Instance instance, Rotation rotationNew, Autodesk.Revit.DB.Document
                                                                                            document)
        {
            using (var t = pelriVio.UtilsMirror.Revit.TransactionHandling.TransactionManager.getTransaction(
                       document, i18n._TR("Rotieren"),
                       true))
            {
                // Both values are read before anything moves, because the moves below change the
                // total transform they come from.
                Rotation rotationOld = getAbsoluteRotation(instance);
                XYZ currentPosition = getAbsolutePosition(instance);
                // move to (0,0,0)
                instance.Location.Move(-currentPosition);
                // The old rotation was applied X, Y, Z, so it is undone in the reverse order Z, Y,
                // X.
                if (-rotationOld.rotationOverZAxis != 0)
                    instance.Location.Rotate(Autodesk.Revit.DB.Line.CreateBound(XYZ.Zero, XYZ.BasisZ), -rotationOld.rotationOverZAxis);
                // Each inverse turn, here and in the step above, is about a global axis through
                // the origin. This works only because the instance was first shifted so its
                // position sits at the origin.
                if (-rotationOld.rotationOverYAxis != 0)
                    instance.Location.Rotate(Autodesk.Revit.DB.Line.CreateBound(XYZ.Zero, XYZ.BasisY), -rotationOld.rotationOverYAxis);
                if (-rotationOld.rotationOverXAxis != 0)
                    instance.Location.Rotate(Autodesk.Revit.DB.Line.CreateBound(XYZ.Zero, XYZ.BasisX), -rotationOld.rotationOverXAxis);

                // The new angles are then applied X, Y, Z from the unrotated state, so
                // getAbsoluteRotation afterwards returns rotationNew. The exception is the case
                // with Y at ±π/2, where Z is folded into X.
                if (rotationNew.rotationOverXAxis != 0)
                    instance.Location.Rotate(Autodesk.Revit.DB.Line.CreateBound(XYZ.Zero, XYZ.BasisX), rotationNew.rotationOverXAxis);
                if (rotationNew.rotationOverYAxis != 0)
                    instance.Location.Rotate(Autodesk.Revit.DB.Line.CreateBound(XYZ.Zero, XYZ.BasisY), rotationNew.rotationOverYAxis);
                if (rotationNew.rotationOverZAxis != 0)
                    instance.Location.Rotate(Autodesk.Revit.DB.Line.CreateBound(XYZ.Zero, XYZ.BasisZ), rotationNew.rotationOverZAxis);

                // move back to where it was before
                instance.Location.Move(currentPosition);

                t.commit(false);
            }
        }

        /// <summary>
        /// Adds the rotation part of a transform to the instance's current orientation rather than
        /// replacing it. The transform's origin is not used.
        /// </summary>
        public static void rotate(Instance instance, Transform transform, Autodesk.Revit.DB.Document
                                                                              document, bool
                                                                                            bAroundItself = true)
        {
            using (var t = pelriVio.UtilsMirror.Revit.TransactionHandling.TransactionManager.getTransaction(
                       document, i18n._TR("Rotieren"),
                       true))
            {
                Rotation rotationFromTransform =
                    getAbsoluteRotation(transform);
                rotate(instance, rotationFromTransform, document, bAroundItself);

                t.commit(false);
            }
        }

        public static void rotate(Instance instance, Transform transform, XYZ
                                                                              rotationPoint,
            Autodesk.Revit.DB.Document
                document)
        {
            using (var t = pelriVio.UtilsMirror.Revit.TransactionHandling.TransactionManager.getTransaction(
                       document, i18n._TR("Rotieren"),
                       true))
            {
                Rotation rotationFromTransform =
                    getAbsoluteRotation(transform);
                rotate(instance, rotationFromTransform, rotationPoint, document);
                t.commit(false);
            }
        }

        /// <summary>
        /// Chooses the pivot: the instance's own position when bAroundItself is true, otherwise the
        /// model origin.
        /// </summary>
        public static void rotate(Instance instance, Rotation rotation, Autodesk.Revit.DB.Document
                                                                            document, bool
                                                                                           bAroundItself = true)
        {
            using (var t = pelriVio.UtilsMirror.Revit.TransactionHandling.TransactionManager.getTransaction(
                       document, i18n._TR("Rotieren"),
                       true))
            {
                XYZ rotationPoint = XYZ.Zero;
                if (bAroundItself)
                    rotationPoint = getAbsolutePosition(instance);

                rotate(instance, rotation, rotationPoint, document);
                t.commit(false);
            }
        }

        /// <summary>
        /// Does the turning for every rotate overload. Example: with pivot (10,0,0), Z = π/2 and
        /// the instance at (12,0,0), the instance moves to (2,0,0), turns to (0,2,0) and ends at
        /// (10,2,0).
        /// </summary>
        public static void rotate(Instance instance, Rotation rotation, XYZ
                                                                            rotationPoint, Autodesk.Revit.DB.Document
                                                                                               document)
        {
            using (var t = pelriVio.UtilsMirror.Revit.TransactionHandling.TransactionManager.getTransaction(
                       document, i18n._TR("Rotieren"),
                       true))
            {
                // move to (0,0,0)
                instance.Location.Move(-rotationPoint);

                if (rotation.rotationOverXAxis != 0)
                    instance.Location.Rotate(Autodesk.Revit.DB.Line.CreateBound(XYZ.Zero, XYZ.BasisX), rotation.rotationOverXAxis);
                if (rotation.rotationOverYAxis != 0)
                    instance.Location.Rotate(Autodesk.Revit.DB.Line.CreateBound(XYZ.Zero, XYZ.BasisY), rotation.rotationOverYAxis);
                if (rotation.rotationOverZAxis != 0)
                    instance.Location.Rotate(Autodesk.Revit.DB.Line.CreateBound(XYZ.Zero, XYZ.BasisZ), rotation.rotationOverZAxis);

                // move back to where it was before
                instance.Location.Move(rotationPoint);
                t.commit(false);
            }
        }

        /// <summary>
        /// Only the translation part is returned; the rotation is ignored.
        /// </summary>
        public static XYZ getAbsolutePosition(this Transform transform)
        {
            return transform.Origin;
        }

        public static XYZ getAbsolutePosition(Instance instance)
        {
            return getAbsolutePosition(instance.GetTotalTransform());
        }

        /// <summary>
        /// Places the instance so its total-transform origin lands on positionNew, keeping its
        /// rotation.
        /// </summary>
        public static void setAbsolutePosition(this Instance instance, XYZ positionNew, Autodesk.Revit.DB.Document
                                                                                       document)
        {
            using (var t = pelriVio.UtilsMirror.Revit.TransactionHandling.TransactionManager.getTransaction(
                       document, i18n._TR("Positionieren"),
                       true))
            {
                XYZ positionOld = getAbsolutePosition(instance);
                // The two relative moves add up to positionNew − positionOld. For example, old
                // (1,2,0) and new (5,2,0) shift the instance by (4,0,0).
                instance.Location.Move(-positionOld);
                instance.Location.Move(positionNew);
                t.commit(false);
            }
        }


        /// <summary>
        /// Builds a rotation about the origin that turns srcVector's direction onto targetVector's.
        /// Lengths do not matter because both copies are normalized.
        /// </summary>
        public static Autodesk.Revit.DB.Transform fromVectorToVector(XYZ srcVector, XYZ targetVector)
        {
            //http://forums.autodesk.com/t5/revit-api/determine-rotation-angle-between-two-given-xyz-directions/td-p/4243481

            XYZ srcCopy = new XYZ(0, 0, 0) + srcVector; //To clone the vector
            XYZ targetCopy = new XYZ(0, 0, 0) + targetVector; //To clone the vector

            // Normalizing the vectors
            srcCopy = srcCopy.Normalize();
            targetCopy = targetCopy.Normalize();

            // Getting angle between vectors, that in in RAD
            double angleRad = srcCopy.AngleTo(targetCopy);

            // The direction vector of the rotation is equal to the cross product of the two vectors
            // in case the angle is not 0 or 180!
            XYZ axis;
            // AngleTo gives a value from 0 to π. At or near 0 or π the cross product is almost
            // zero and gives no usable axis, so a vector perpendicular to the source is used. A
            // turn of 0 or π about it maps the source onto itself or its opposite.
            if (angleRad.IsAlmostEqual(2 * Math.PI) ||
                angleRad.IsAlmostEqual(Math.PI) ||
                angleRad.IsAlmostZero())
            {
                axis = pelriVio.UtilsMirror.Revit.LinMath.Geometry.getArbitraryPerpendicularVector(srcCopy);
            }
            else
            {
                // Otherwise, by the right-hand rule, a positive turn about src × target moves the
                // source toward the target.
                axis = srcCopy.CrossProduct(targetCopy);
            }

            // https://en.wikipedia.org/wiki/Rotation_matrix
            Transform trf = Transform.CreateRotation(axis, angleRad);

            // The result is checked on the normalized source. Example: src (1,0,0) and target
            // (0,1,0) give angle π/2 and axis (0,0,1), which maps X onto Y, so that rotation is
            // returned here.
            if (trf.OfVector(srcCopy).VectorIsAlmostEqualTo(targetCopy))
            {
                return trf;
            }
            else
            {
                // Otherwise the same axis is kept and the turn goes the other way via 2π minus the
                // angle. This result is returned without a second check.
                angleRad = (2 * Math.PI) - angleRad;
                trf = Transform.CreateRotation(axis, angleRad);
            }

            return trf;
        }
    }

    public static class WorksharingExtensions
    {
        /// <summary>
        /// Always true in a non-workshared document. Otherwise it is true only when the element is
        /// checked out by the current user or by nobody, so an element owned by another user gives
        /// false.
        /// </summary>
        public static bool CanEditElement(this Document doc, ElementId id)
        {
            if (doc == null) throw new ArgumentNullException("doc");
            if (id == null) throw new ArgumentNullException("id");
            if (id == ElementId.InvalidElementId) throw new ArgumentException("invalid element id", "id");

            if (!doc.IsWorkshared)
                return true;

            var status = WorksharingUtils.GetCheckoutStatus(doc, id);
            return status == CheckoutStatus.OwnedByCurrentUser || status == CheckoutStatus.NotOwned;
        }
    }
}
