/*
 * Works out the volume of an element through AnnotationHelper's volume query. A cell is summed
 * child by child, a mesh header counts as zero, and any other element is queried directly. When
 * the direct query on a cell child throws, the child is converted to a solid body, rebuilt as an
 * element in GeometryHelper's 3D model and queried again. A child that still fails adds nothing.
 */
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Zenmenex.Kernel;
using System;
using System.Linq;

namespace ZENMENEX.Kernel
{
    /// <summary>
    /// 提取元素体积。可包含构件名称和体积例如：G660.T2.右.14号（G666左幅二绕城立交桥）<14.07>
    /// </summary>
    /// <remarks>
    /// -关键字 ： 工程量提取，工程量，元素提取，体积提取，体积，查找混凝土
    /// -关键函数：VolumeHelper GetVolume
    /// -引用文件： ZENMENEX.Kernel ，AnnotationHelper.cs
    /// </remarks>
    public class VolumeHelper
    {
        public static double GetVolume(Element element)
        {
            try
            {
                if (element is CellHeaderElement)
                {
                    return GetCellElementVolume(element as CellHeaderElement);
                }
                else if (element is MeshHeaderElement)
                {
                    return 0;
                }
                else
                {
                    return AnnotationHelper.Instance.GetVolumeProperties(element);
                }

            }
            catch (Exception)
            {

                // Any exception in the lookup, including one from inside a cell, ends in 0, so a
                // failed measurement and a true zero volume look the same to the caller.
                return 0;
            }

        }


        private static double GetCellElementVolume(CellHeaderElement myCell)
        {
            if (myCell == null)
            {
                return 0;
            }
            var cell = myCell.AsCellQuery();

            ((Element)cell).IsEffectivelyLocked(true, true);

            ((Element)cell).ExposeChildren(ExposeChildrenReason.Count);

            var children = ((Element)cell).GetChildren();

            // A cell with no children throws here, and GetVolume turns that into a volume of 0.
            var fi = children.ElementAt(0);

            double volume = 0;
            foreach (var item in children)
            {
                try
                {
                    var childVolume = AnnotationHelper.Instance.GetVolumeProperties(item);
                    volume += childVolume;
                    // A successful direct query skips the body conversion below.
                    continue;
                }
                catch (Exception)
                {

                 
                }

                SolidKernelEntity body = null;
                // A child that cannot become a solid body is passed over.
                if (Convert1.ElementToBody(out body, item, true, true, true) != BentleyStatus.Success)
                {
                    continue;
                }
                var bodyElement = DraftingElementSchema.ToElement(GeometryHelper.DgnModel3d, body, null);
                if (bodyElement != null)
                {
                    try
                    {
                        var childVolume = AnnotationHelper.Instance.GetVolumeProperties(bodyElement);
                        volume += childVolume;

                    }
                    catch (Exception)
                    {


                    }
                }

            }


            return volume;
        }
    }
}
