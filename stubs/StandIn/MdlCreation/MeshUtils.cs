// Stand-in for the native wrapper MdlCreation (not the real library): meshes made from solids, and
// the mesh booleans. The host's solids kernel is not rebuilt, so a boolean reports no result (id 0).
using System.Collections.Generic;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using StandIn;

namespace MdlCreation
{
    public static class MeshUtils
    {
        /// <summary>
        /// Facets the solids (and meshes) of the element with that id, a cell's children included,
        /// into one mesh added to the element's model; returns the mesh's id, or 0 when there is
        /// nothing to facet.
        /// </summary>
        public static ulong SolidToMesh(ulong solidElementId)
        {
            var source = HostApp.Current?.File.StoredById((long)solidElementId);
            if (source == null) { return 0; }
            var points = new List<DPoint3d>();
            var faces = new List<int[]>();
            foreach (var part in source.SelfAndDescendants())
            {
                if (part is SolidElement solid) { solid.AppendFacets(points, faces); }
                else if (part is MeshHeaderElement mesh)
                {
                    int offset = points.Count;
                    points.AddRange(mesh.Points);
                    foreach (var face in mesh.Faces) { faces.Add(System.Array.ConvertAll(face, i => i + offset)); }
                }
            }
            if (faces.Count == 0) { return 0; }
            var result = new MeshHeaderElement(source.Model, points, faces)
            {
                Level = source.Level, Color = source.Color, Weight = source.Weight, Style = source.Style
            };
            result.AddToModel();
            return (ulong)result.Id;
        }

        public static ulong MeshBoolIntersection(ulong meshA, ulong meshB) => NoResult(nameof(MeshBoolIntersection), meshA, meshB);
        public static ulong MeshBoolIntersectionLine(ulong meshA, ulong meshB) => NoResult(nameof(MeshBoolIntersectionLine), meshA, meshB);
        public static ulong MeshBoolDifference(ulong meshA, ulong meshB) => NoResult(nameof(MeshBoolDifference), meshA, meshB);
        public static ulong MeshBoolDifference2(ulong meshA, ulong meshB) => NoResult(nameof(MeshBoolDifference2), meshA, meshB);
        public static ulong MeshBoolUnion(ulong meshA, ulong meshB) => NoResult(nameof(MeshBoolUnion), meshA, meshB);
        public static ulong MeshBoolUnion2(ulong meshA, ulong meshB) => NoResult(nameof(MeshBoolUnion2), meshA, meshB);

        private static ulong NoResult(string operation, ulong meshA, ulong meshB)
        {
            HostLog.Write(operation + "(" + meshA + ", " + meshB + "): no solids kernel here, no result");
            return 0;
        }
    }
}
