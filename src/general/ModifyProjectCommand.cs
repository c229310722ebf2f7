/*
 * A pick tool for subgrade component models. Each dynamic frame locates the head element under the
 * cursor and highlights it when it is a cell whose name parses as a RoadSubgradName. With IsModify
 * set, some of those components open a modal dialog during the frame and pass the chosen operation
 * to ModifyElement. A data click calls ModifyElement with the default Create operation and exits
 * only when that returns true. Preparation works out the component name for other callers.
 */
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.CifNET.GeometryModel.SDK;
using Zenmenex.Kernel;
using ZenmenexData;
using System;
using System.Collections.Generic;

namespace general
{
    /// <summary>
    /// 构件提取基类
    /// </summary>
    public class ModifyProjectCommand : DgnElementSetTool
    {
        /// <summary>
        /// When true, hovering over a listed component opens the operation dialog straight from the
        /// dynamic frame.
        /// </summary>
        protected bool IsModify = false;
        /// <summary>
        /// Static dialog shared by every instance, closed and cleared on a data click and on exit.
        /// </summary>
        static SuspensionIconForm form;

        protected override void OnRestartTool()
        {
        }

        protected override bool IsModifyOriginal()
        {
            return false;
        }

        public override StatusInt OnElementModify(Element element)
        {
            return StatusInt.Error;
        }

        protected override void OnPostInstall()
        {
            this.BeginPickElements();

            AccuSnap.LocateEnabled = true;
            AccuSnap.SnapEnabled = true;

            Bentley.DgnPlatformNET.NotificationManager.OutputPrompt("请选择路基构件模型.");
            base.OnPostInstall();

            this.BeginDynamics();
        }

        protected override void OnDynamicFrame(DgnButtonEvent ev)
        {
            HitPath path = this.DoLocate(ev, true, 0);
            if (path == null) { return; }

            // The head element is used so that hovering over part of a cell yields the whole cell.
            var ele = path.GetHeadElement();
            if (ele == null) { return; }

            if (ele is CellHeaderElement)
            {
                RoadSubgradName subgradeName;

                CellHeaderElement cellHeader = ele as CellHeaderElement;

                try
                {
                    // The cell name has to parse as a RoadSubgradName, or the element is neither
                    // highlighted nor offered for change.
                    if (!Enum.TryParse(cellHeader.CellName, out subgradeName))
                    { return; }

                    var setter = new ElementPropertiesSetter();
                    setter.SetColor(2);
                    setter.SetWeight(10);
                    setter.Apply(ele);

                    var redraw = new RedrawElems();
                    redraw.DrawMode = DgnDrawMode.TempDraw;
                    redraw.DrawPurpose = DrawPurpose.Dynamics;
                    redraw.SetDynamicsViewsFromActiveViewSet(Bentley.MstnPlatformNET.Session.GetActiveViewport());
                    redraw.DoRedraw(ele);

                    if (IsModify)
                    {
                        switch (subgradeName)
                        {
                            case RoadSubgradName.NormalSubgradeParameter:
                            case RoadSubgradName.HardAreaRefilledsubgradeParameter:
                            case RoadSubgradName.BedAreaLayerSoilParameter:
                            case RoadSubgradName.PostGroutingParameter:
                            case RoadSubgradName.LongitudinalDrainageDitchParameter:
                            case RoadSubgradName.DitchEarthFillAndCutParameter:
                            case RoadSubgradName.LongSandColumnParameter:
                                {
                                    // The dialog is modal, so the frame waits until it closes, and
                                    // the using block disposes it afterwards.
                                    using (form = new SuspensionIconForm())
                                    {
                                        form.Text = cellHeader.CellName;
                                        if (System.Windows.Forms.DialogResult.OK == form.ShowDialog())
                                        {
                                            ModifyElement(ele, form.operation);
                                        }
                                    }
                                    break;
                                }
                        }
                    }
                }
                catch
                {
                    // Any exception in highlighting or in the dialog ends the frame without a
                    // message.
                    return;
                }
            }
        }

        protected override bool OnDataButton(DgnButtonEvent ev)
        {
            // Closes a dialog that may still be open from the hover path before the click is
            // handled.
            if (form != null)
            {
                form.Close();
                form = null;
            }
            var path = this.DoLocate(ev, true, 0);
            if (path == null) { return false; }

            var ele = path.GetHeadElement();
            if (ele == null) { return false; }
            // When ModifyElement returns false the tool stays active so another element can be
            // picked.
            if (!ModifyElement(ele))
            {
                return false;
            }

            this.ExitTool();
            return true;
        }

        protected override bool OnResetButton(DgnButtonEvent ev)
        {
            this.ExitTool();
            return true;
        }

        protected override void ExitTool()
        {

            if (form != null)
            {
                form.Close();
                form = null;
            }
            base.ExitTool();
        }

        protected bool Preparation(Element el, out RoadSubgradName subgradeName)
        {
            // The -1 value stands for no match; it can still come back with true from the property
            // branch when no name parses.
            subgradeName = (RoadSubgradName)(-1);
            if (el == null) { return false; }

            if (el is CellHeaderElement)
            {
                if (!Enum.TryParse(((CellHeaderElement)el).CellName, out subgradeName))
                { return false; }
            }
            else if (el is SharedCellElement)
            {
                if (!Enum.TryParse(((SharedCellElement)el).CellName, out subgradeName))
                { return false; }
            }
            else
            {
                System.Collections.Generic.List<String> propertyNames = new List<string>();
                var nameGroup = NameGroupHelper.GetNameGroupElement(GeometryHelper.DgnModel3d, el);
                if (nameGroup != null)
                {
                    propertyNames = SelectUtil.GetPropertiesFromElement(nameGroup);

                }
                else
                {
                    propertyNames = SelectUtil.GetPropertiesFromElement(el);
                }

                // Known suffixes are stripped before parsing and the first match wins, so a
                // property "LinealTempWarParam" becomes "LinealTempWar".
                foreach (var item in propertyNames)
                {
                    if (Enum.TryParse(item.Replace("Parameter", "").
                        Replace("Paramter", "").Replace("Param", ""), out RoadSubgradName parsed))
                    { subgradeName = parsed; break; }
                }
            }
            // For these two components, when the active model is 2D, view 2 is switched on and
            // made the active viewport.
            if (subgradeName == RoadSubgradName.LinealTempWar || subgradeName == RoadSubgradName.LongSandColumnParameter)
            {
                if (!Bentley.MstnPlatformNET.Session.Instance.GetActiveDgnModel().Is3d)
                {
                    Bentley.MstnPlatformNET.Session.Instance.Keyin("VIEW ON " + 2);
                    SetActiveViewPortTool.SetViewport(2);
                }
            }
            return true;
        }

        /// <summary>
        /// Hook called from the click and from the dialog; here it just returns true, and it is
        /// virtual so subclasses can override it.
        /// </summary>
        public virtual bool ModifyElement(Element el, ModifyOperation operation = ModifyOperation.Create)
        {
            return true;
        }
    }
}
