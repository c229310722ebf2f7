/*
 * Runs Boolean intersection, difference and union between two model elements through MeshUtils.
 * MeshUtils takes element IDs and returns the ID of a new element, which
 * BELLEROUtil.getElementFromID then turns back into an Element. Operands that are not
 * MeshHeaderElement are first converted with SolidToMesh into temporary meshes. Each temporary
 * mesh has a delete flag, so only meshes made here are removed afterwards. The *2 methods and
 * IntersectPlane leave the caller's elements in the model. IntersectSolid and SubstractSolid may
 * add inputs to the model and delete originals, while Intersect, Substract and Union pass IDs
 * straight through.
 */
using Bentley.DgnPlatformNET.Elements;
using Zenmenex.Kernel;
using System.Collections.Generic;
using DPoint3d = Bentley.GeometryNET.DPoint3d;

namespace general
{
    using MdlCreation;

    /// <summary>
    /// Stateless set of static helpers; every Boolean result is a new element found by ID.
    /// </summary>
    public class BoolMeshHelp
    {
        /// <summary>
        /// 两几何体取交集
        /// </summary>
        public static Element IntersectSolid2(Element oldEle, Element reduceEle)
        {
            Element oldMeshEle;
            Element reduceMeshEle;
            bool deleteReduce;
            bool deleteOld;
            // TransToMesh does the ID checks and conversions. When it returns false it has already
            // removed any mesh it made, so returning null here leaves nothing behind.
            if (!TransToMesh(oldEle, reduceEle, out oldMeshEle, out reduceMeshEle, out deleteReduce, out deleteOld))
                return null;

            // MeshUtils returns a ulong ID that is narrowed to int for the lookup. The temporary
            // meshes are deleted only after this call, because their IDs are its operands.
            Element subEle = BELLEROUtil.getElementFromID((int)MeshUtils.MeshBoolIntersection((ulong)oldMeshEle.ElementId, (ulong)reduceMeshEle.ElementId));

            // Only meshes created by TransToMesh are deleted; a mesh the caller passed in stays in
            // the model.
            if (deleteOld)
            {
                oldMeshEle.DeleteFromModel();
            }
            if (deleteReduce)
            {
                reduceMeshEle.DeleteFromModel();
            }
            return subEle;
        }

        /// <summary>
        /// Uses the same conversion and cleanup as IntersectSolid2, but hands the meshes to
        /// MeshBoolIntersectionLine. The caller's elements are left in the model.
        /// </summary>
        public static Element IntersectPlane(Element oldEle, Element reduceEle)
        {
            Element oldMeshEle;
            Element reduceMeshEle;
            bool deleteReduce;
            bool deleteOld;
            if (!TransToMesh(oldEle, reduceEle, out oldMeshEle, out reduceMeshEle, out deleteReduce, out deleteOld))
                return null;

            Element subEle = BELLEROUtil.getElementFromID((int)MeshUtils.MeshBoolIntersectionLine((ulong)oldMeshEle.ElementId, (ulong)reduceMeshEle.ElementId));

            if (deleteOld)
            {
                oldMeshEle.DeleteFromModel();
            }
            if (deleteReduce)
            {
                reduceMeshEle.DeleteFromModel();
            }
            return subEle;
        }

        /// <summary>
        /// 几何体相减
        /// </summary>
        public static Element SubstractSolid2(Element oldEle, Element reduceEle)
        {
            // Both operands must be non-null and already in the model with a non-zero ID, since
            // conversion and the Boolean call work only on IDs.
            if (reduceEle == null || oldEle == null || reduceEle.ElementId == 0 || oldEle.ElementId == 0)
            {
                return null;
            }

            bool deleteReduce = false;
            Element reduceMeshEle = null;
            // A non-mesh operand becomes a temporary mesh that this method owns and must delete. A
            // mesh operand is used as is and never deleted here.
            if (!(reduceEle is MeshHeaderElement))
            {
                reduceMeshEle = BELLEROUtil.getElementFromID((int)MeshUtils.SolidToMesh((ulong)reduceEle.ElementId));
                deleteReduce = true;
            }
            else
            {
                reduceMeshEle = reduceEle;
                deleteReduce = false;
            }

            // The old operand follows the same rule, tracked by its own flag.
            bool deleteOld = false;
            Element oldMeshEle = null;
            if (!(oldEle is MeshHeaderElement))
            {
                oldMeshEle = BELLEROUtil.getElementFromID((int)MeshUtils.SolidToMesh((ulong)oldEle.ElementId));
                deleteOld = true;
            }
            else
            {
                oldMeshEle = oldEle;
                deleteOld = false;
            }

            // Whichever conversion failed, the other temporary mesh (if one was made) is removed
            // before returning null, so the caller's elements and the model are left as they were.
            if (oldMeshEle == null)
            {
                if (deleteReduce && reduceMeshEle != null)
                    reduceMeshEle.DeleteFromModel();

                return null;
            }
            if (reduceMeshEle == null)
            {
                if (deleteOld && oldMeshEle != null)
                    oldMeshEle.DeleteFromModel();

                return null;
            }

            // The old mesh ID is passed first and the reduce mesh ID second; swapping them changes
            // which body is cut from which.
            Element subEle = BELLEROUtil.getElementFromID((int)MeshUtils.MeshBoolDifference2((ulong)oldMeshEle.ElementId, (ulong)reduceMeshEle.ElementId));

            // Cleanup runs after the result is resolved and touches only temporaries, never the
            // original inputs.
            if (deleteOld && oldMeshEle != null)
            {
                oldMeshEle.DeleteFromModel();
            }

            if (deleteReduce && reduceMeshEle != null)
            {
                reduceMeshEle.DeleteFromModel();
            }

            return subEle;
        }

        /// <summary>
        /// 几何体合并
        /// </summary>
        public static Element UnionSolid2(Element oldEle, Element reduceEle)
        {
            // Uses the same preconditions, conversion and failure cleanup as SubstractSolid2; only
            // the Boolean call differs.
            if (reduceEle == null || oldEle == null || reduceEle.ElementId == 0 || oldEle.ElementId == 0)
            {
                return null;
            }
            bool deleteReduce = false;
            Element reduceMeshEle = null;
            if (!(reduceEle is MeshHeaderElement))
            {
                reduceMeshEle = BELLEROUtil.getElementFromID((int)MeshUtils.SolidToMesh((ulong)reduceEle.ElementId));
                deleteReduce = true;
            }
            else
            {
                reduceMeshEle = reduceEle;
                deleteReduce = false;
            }

            bool deleteOld = false;
            Element oldMeshEle = null;
            // The old operand is converted only when it is not already a mesh, so a mesh input is
            // never deleted below.
            if (!(oldEle is MeshHeaderElement))
            {
                oldMeshEle = BELLEROUtil.getElementFromID((int)MeshUtils.SolidToMesh((ulong)oldEle.ElementId));
                deleteOld = true;
            }
            else
            {
                oldMeshEle = oldEle;
                deleteOld = false;
            }

            if (oldMeshEle == null)
            {
                if (deleteReduce && reduceMeshEle != null)
                    reduceMeshEle.DeleteFromModel();

                return null;
            }
            if (reduceMeshEle == null)
            {
                if (deleteOld && oldMeshEle != null)
                    oldMeshEle.DeleteFromModel();

                return null;
            }

            // Old and reduce mesh IDs go to MeshBoolUnion2 in that order; the result is a new
            // element, separate from both inputs.
            Element subEle = BELLEROUtil.getElementFromID((int)MeshUtils.MeshBoolUnion2((ulong)oldMeshEle.ElementId, (ulong)reduceMeshEle.ElementId));

            // Only the meshes created above are removed; the returned union element is kept.
            if (deleteOld && oldMeshEle != null)
            {
                oldMeshEle.DeleteFromModel();
            }

            if (deleteReduce && reduceMeshEle != null)
            {
                reduceMeshEle.DeleteFromModel();
            }
            return subEle;
        }

        /// <summary>
        /// The result is written back through ref, so on failure the caller's variable becomes
        /// null. When the difference yields ID 0, the variable keeps the old element, since
        /// SubstractSolid returns it unchanged.
        /// </summary>
        public static Element SubstractCustom(ref Element oldEle, Element reduceEle, bool deleteReduce)
        {
            oldEle = SubstractSolid(oldEle, reduceEle, deleteReduce);

            return oldEle;
        }

        /// <summary>
        /// 几何体求交
        /// </summary>
        public static Element IntersectSolid(Element oldEl, Element reduceEle)
        {
            // An element that is not yet in the model is added first, because SolidToMesh works on
            // an element ID; it is taken out again when nothing is intersected.
            bool addedReduce = false;
            bool addedOld = false;
            // An element with ID 0 is added here and flagged, so a later failure can take it out
            // again.
            if (reduceEle.ElementId == 0)
            {
                reduceEle.AddToModel();
                addedReduce = true;
            }
            Element reduceSolid = null;
            if (!(reduceEle is MeshHeaderElement))
            {
                Element meshElement = BELLEROUtil.getElementFromID((int)MeshUtils.SolidToMesh((ulong)reduceEle.ElementId));
                // Destructive: the original solids are removed once both meshes exist, and both
                // operands are deleted after the intersection. Callers lose both inputs. When an
                // operand gives no mesh, both are kept, and nothing is intersected.
                if (meshElement == null)
                {
                    if (addedReduce) reduceEle.DeleteFromModel();
                    return null;
                }
                // reduceSolid keeps the original solid so it can still be deleted after reduceEle
                // has been swapped for its mesh.
                reduceSolid = reduceEle;
                reduceEle = meshElement;
            }
            if (oldEl.ElementId == 0)
            {
                oldEl.AddToModel();
                addedOld = true;
            }
            if (!(oldEl is MeshHeaderElement))
            {
                Element meshElement = BELLEROUtil.getElementFromID((int)MeshUtils.SolidToMesh((ulong)oldEl.ElementId));
                if (meshElement == null)
                {
                    // On failure to mesh the old element, the reduce mesh made above is removed.
                    // The reduce original and the old element are removed only if this method
                    // added them; originals already in the model stay.
                    if (reduceSolid != null) reduceEle.DeleteFromModel();
                    if (addedReduce) (reduceSolid ?? reduceEle).DeleteFromModel();
                    if (addedOld) oldEl.DeleteFromModel();
                    return null;
                }
                // The old original is deleted as soon as its mesh exists, before the intersection
                // runs.
                oldEl.DeleteFromModel();
                oldEl = meshElement;
            }
            if (reduceSolid != null) reduceSolid.DeleteFromModel();
            // If a caller passed a mesh as either operand, that mesh itself is one of the two
            // elements deleted right after this call.
            Element subEle = BELLEROUtil.getElementFromID((int)MeshUtils.MeshBoolIntersection((ulong)oldEl.ElementId, (ulong)reduceEle.ElementId));
            oldEl.DeleteFromModel();
            reduceEle.DeleteFromModel();
            return subEle;
        }

        /// <summary>
        /// 几何体差运算
        /// </summary>
        /// <param name="deleteReduce">是否删除用于相减的模型</param>
        public static Element SubstractSolid(Element oldOriginEl, Element reduceOriginEle, bool deleteReduce)
        {
            Element reduceMeshEle = null;
            bool deleteReduceMesh = false;
            bool deleteOld = false;
            // A cutter not yet in the model is added so it has an ID. Unlike the old element this
            // is not tracked, so it is removed later only when deleteReduce is true.
            if (reduceOriginEle.ElementId == 0)
                reduceOriginEle.AddToModel();

            if (!(reduceOriginEle is MeshHeaderElement))
            {
                // deleteReduceMesh marks a temporary mesh made here; deleteReduce is the caller's
                // separate choice about the original cutter.
                reduceMeshEle = BELLEROUtil.getElementFromID((int)MeshUtils.SolidToMesh((ulong)reduceOriginEle.ElementId));
                deleteReduceMesh = true;

            }
            else
            {
                reduceMeshEle = reduceOriginEle;
                deleteReduceMesh = false;
            }

            // Returns early when conversion fails; the cutter is deleted if asked, as below.
            if (reduceMeshEle == null)
            {
                if (deleteReduce) reduceOriginEle.DeleteFromModel();
                return null;
            }



            // addedOld lets the failure path remove an old element that only this method put into
            // the model.
            bool addedOld = false;
            if (oldOriginEl.ElementId == 0)
            {
                oldOriginEl.AddToModel();
                addedOld = true;
            }

            Element oldMeshEle = null;
            // When the old element is already a mesh, deleteOld stays false because oldMeshEle is
            // the same element as oldOriginEl.
            if (!(oldOriginEl is MeshHeaderElement))
            {
                oldMeshEle = BELLEROUtil.getElementFromID((int)MeshUtils.SolidToMesh((ulong)oldOriginEl.ElementId));
                deleteOld = true;
            }
            else
            {
                oldMeshEle = oldOriginEl;
                deleteOld = false;
            }

            // If the old element's conversion fails here, the temporary reduce mesh goes, the
            // cutter if asked, and the old element if it was added above.
            if (oldMeshEle == null || reduceMeshEle == null)
            {
                if (deleteReduceMesh) reduceMeshEle.DeleteFromModel();
                if (deleteReduce) reduceOriginEle.DeleteFromModel();
                if (addedOld) oldOriginEl.DeleteFromModel();
                return null;
            }

            int subtractId = (int)MeshUtils.MeshBoolDifference((ulong)oldMeshEle.ElementId, (ulong)reduceMeshEle.ElementId);

            // A result ID of 0 counts as no result: temporary meshes and, if asked, the cutter are
            // removed, and oldOriginEl is returned still in the model, even if it was added above.
            if (subtractId == 0)
            {
                if (deleteOld)
                {
                    oldMeshEle.DeleteFromModel();
                }

                if (deleteReduceMesh)
                {
                    reduceMeshEle.DeleteFromModel();
                }

                if (deleteReduce)
                {
                    reduceOriginEle.DeleteFromModel();
                }

                return oldOriginEl;
            }

            Element subEle = BELLEROUtil.getElementFromID(subtractId);
            // On success the old element is deleted and replaced by subEle. When it was itself a
            // mesh, that deletion already removed oldMeshEle, which is why deleteOld is false in
            // that case.
            oldOriginEl.DeleteFromModel();
            if (deleteOld)
            {
                oldMeshEle.DeleteFromModel();
            }

            if (deleteReduceMesh)
            {
                reduceMeshEle.DeleteFromModel();
            }

            // When the cutter was already a mesh, reduceOriginEle and reduceMeshEle are the same
            // element, so deleteReduce alone decides whether it goes.
            if (deleteReduce)
            {
                reduceOriginEle.DeleteFromModel();
            }
            return subEle;
        }

        /// <summary>
        /// 几何体求交
        /// </summary>
        public static Element Intersect(Element oldEl, Element reduceEle)
        {
            // Elements are used as they stand, with no conversion, null check or cleanup, so both
            // inputs remain in the model.
            Element subEle = BELLEROUtil.getElementFromID((int)MeshUtils.MeshBoolIntersection((ulong)oldEl.ElementId, (ulong)reduceEle.ElementId));
            return subEle;
        }

        /// <summary>
        /// 几何体求差
        /// </summary>
        public static Element Substract(Element oldEl, Element reduceEle)
        {
            // Old element first, reduce element second; nothing is converted or deleted.
            Element subEle = BELLEROUtil.getElementFromID((int)MeshUtils.MeshBoolDifference((ulong)oldEl.ElementId, (ulong)reduceEle.ElementId));
            return subEle;
        }

        public static MeshHeaderElement GetPlanMesh(List<DPoint3d> pts)
        {
            // With 4 points the face list is [1, 2, 3, 4, 0]: each point's index plus one, in
            // point order, followed by a single 0. The list and the points go to
            // MeshHelper.CreateMeshMethod.
            List<int> faceList = new List<int>();
            for (int i = 0; i < pts.Count; i++)
            {
                faceList.Add(i + 1);
            }

            faceList.Add(0);


            return MeshHelper.CreateMeshMethod(pts, faceList);
        }

        /// <summary>
        /// 几何体求并
        /// </summary>
        public static Element Union(Element oldEl, Element reduceEle)
        {
            // Like Intersect and Substract, the IDs are passed straight through and both inputs
            // are kept.
            Element subEle = BELLEROUtil.getElementFromID((int)MeshUtils.MeshBoolUnion((ulong)oldEl.ElementId, (ulong)reduceEle.ElementId));
            return subEle;
        }

        /// <summary>
        /// Used by IntersectSolid2 and IntersectPlane. It returns false without creating anything
        /// when either ID is 0, and otherwise converts non-mesh operands, setting the flags for
        /// which outputs are temporary. After a failed conversion it deletes the other temporary
        /// mesh before returning false, so callers clean up only after true.
        /// </summary>
        private static bool TransToMesh(Element oldEle, Element reduceEle, out Element oldMeshEle, out Element reduceMeshEle, out bool deleteReduce, out bool deleteOld)
        {
            reduceMeshEle = null;
            oldMeshEle = null;
            deleteReduce = false;
            deleteOld = false;
            if (reduceEle.ElementId == 0 || oldEle.ElementId == 0)
                return false;

            if (!(reduceEle is MeshHeaderElement))
            {
                int reduceId = (int)MeshUtils.SolidToMesh((ulong)reduceEle.ElementId);

                reduceMeshEle = BELLEROUtil.getElementFromID(reduceId);
                deleteReduce = true;
            }
            else
            {
                reduceMeshEle = reduceEle;
                deleteReduce = false;
            }

            if (!(oldEle is MeshHeaderElement))
            {
                int oldId = (int)MeshUtils.SolidToMesh((ulong)oldEle.ElementId);

                oldMeshEle = BELLEROUtil.getElementFromID(oldId);
                deleteOld = true;
            }
            else
            {
                oldMeshEle = oldEle;
                deleteOld = false;
            }

            if (oldMeshEle == null)
            {
                if (deleteReduce && reduceMeshEle != null)
                    reduceMeshEle.DeleteFromModel();

                return false;
            }
            else if (reduceMeshEle == null)
            {
                if (deleteOld && oldMeshEle != null)
                    oldMeshEle.DeleteFromModel();

                return false;
            }
            return true;
        }
    }

}
