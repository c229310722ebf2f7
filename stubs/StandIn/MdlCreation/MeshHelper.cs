// Stand-in for the native wrapper MdlCreation (not the real library): a mesh element from vertices
// and a face index list.
using System.Collections.Generic;
using System.Linq;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using StandIn;

namespace MdlCreation
{
    public static class MeshHelper
    {
        /// <summary>
        /// A mesh in the active model, not yet added to it. faceIndices are 1-based vertex numbers,
        /// each face closed by a 0 (e.g. 1,2,3,0,1,3,4,0); null when an index is out of range or no
        /// face has three vertices.
        /// </summary>
        public static MeshHeaderElement CreateMeshMethod(List<DPoint3d> points, List<int> faceIndices)
        {
            var faces = new List<int[]>();
            var face = new List<int>();
            foreach (int index in faceIndices.Concat(new[] { 0 }))
            {
                if (index != 0)
                {
                    if (index < 1 || index > points.Count) { return null; }
                    face.Add(index - 1);
                    continue;
                }
                if (face.Count >= 3) { faces.Add(face.ToArray()); }
                face.Clear();
            }
            return faces.Count == 0 ? null : new MeshHeaderElement(HostApp.Current.ActiveModel, points, faces);
        }
    }
}
