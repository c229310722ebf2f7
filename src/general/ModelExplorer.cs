/*
 * Builds and runs a dockable tree panel that lists the project's levels, alignments and model
 * elements, keeps selection and visibility in step between the tree and the design model, and
 * saves or loads the tree's shape as XML. ShowHelloORDModelExplorer sets the static project type
 * and then docks one shared form. That form's Load event turns on checkboxes and owner drawing and
 * calls RefreshTree, which rebuilds the tree and the flat allNodes list. Each node's Tag is its
 * link to the model: a Level, a COM Element, a DgnPlatform Element or an Alignment, and the
 * select, double-click and check handlers branch on that Tag's type. Saved XML keeps only node
 * Name and Text, so a loaded tree carries no Tags and no link to the model.
 */
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET;
using Bentley.Windowing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Zenmenex.Kernel;
using Zenmenex.Kernel.EC;
using System.Xml;
using System.Text;
using Element = Bentley.Interop.MicroStationDGN.Element;
using Alignment = Bentley.CifNET.GeometryModel.SDK.Alignment;
using Point = System.Drawing.Point;
using Color = System.Drawing.Color;

namespace general
{
    public partial class ModelExplorer : Form
    {
        /// <summary>
        /// Shared form. Instance creates one on demand, ShowHelloORDModelExplorer replaces it with
        /// a docked one, and FormClosed sets it back to null so the next show builds a new form.
        /// </summary>
        private static ModelExplorer sInstance = null;
        /// <summary>
        /// Docked panel returned by WindowManager.DockPanel. ShowHelloORDModelExplorer checks it to
        /// decide whether to reuse the open panel instead of docking another.
        /// </summary>
        private WindowContent mWindowContent;
        /// <summary>
        /// Current transparency of the fade. It stays 0 until the first uncheck sets it to 1.0, so
        /// a check before any uncheck makes the first tick write -0.05 and stop the timer at once.
        /// </summary>
        private double fadeTransparency;
        /// <summary>
        /// COM element that the timer fades. It is replaced on each check of an element node and
        /// read by every tick.
        /// </summary>
        private Bentley.Interop.MicroStationDGN.Element fadeElement;
        /// <summary>
        /// Filled only by Scan, which appends each element it is handed.
        /// </summary>
        List<Bentley.DgnPlatformNET.Elements.Element> eles = new List<Bentley.DgnPlatformNET.Elements.Element>();
        /// <summary>
        /// Reused by treeView1_DragDrop to hold the drop point, first in screen coordinates and
        /// then in client coordinates.
        /// </summary>
        Point Position = new Point(0, 0);
        //定义一个xml对象
        XmlDocument doc = new XmlDocument();
        //定义一个字符串用于构造xml文件
        StringBuilder sb = new StringBuilder();
        //隐藏非checkbox对象
        const int TV_FIRST = 4352;
        /// <summary>
        /// 4352 + 63 = 4415, the tree-view message that sets an item's attributes from a TVITEM
        /// passed in lParam.
        /// </summary>
        const int TVM_SETITEM = TV_FIRST + 63;
        /// <summary>
        /// Tells TVM_SETITEM that only the state and stateMask fields of the TVITEM are to be
        /// applied.
        /// </summary>
        const int TVIF_STATE = 0x8;
        /// <summary>
        /// Covers the state-image bits, where a checkbox tree view keeps each item's checkbox
        /// image. Writing 0 under this mask leaves the item with no checkbox.
        /// </summary>
        const int TVIS_STATEIMAGEMASK = 0xF000;

        /// <summary>
        /// lParam is declared as ref TVITEM so the struct is marshaled by pointer. HideCheckBox is
        /// the only caller.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref TVITEM lParam);

        /// <summary>
        /// Field order and sequential layout must match the native TVITEM so the tree view reads
        /// mask, hItem and state at the right offsets. The Auto charset pairs the text field with
        /// the Auto SendMessage entry point.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private struct TVITEM
        {
            public int mask;
            public IntPtr hItem;
            public int state;
            public int stateMask;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)]
            public string lpszText;
            public int cchTextMax;
            public int iImage;
            public int iSelectedImage;
            public int cChildren;
            public IntPtr lParam;
        }

        /// <summary>
        /// Returns the shared form, creating a plain, undocked one if none exists. Unlike
        /// ShowHelloORDModelExplorer, it does not dock the form.
        /// </summary>
        public static ModelExplorer Instance
        {
            get
            {
                if (sInstance == null)
                    sInstance = new ModelExplorer();
                return sInstance;
            }
        }
        public ModelExplorer()
        {
            InitializeComponent();

            // Lets the station descriptions that CreateLayerTreeNode writes into ToolTipText, and
            // the text set through the append menu, show on hover.
            treeView1.ShowNodeToolTips = true;

        }
        /// <summary>
        /// 项目类型参数
        /// </summary>
        static ZenmenexData.RailWayProjectName projectName;
        /// <summary>
        /// Get project name from option keyin
        /// </summary>
        /// <param name="keyinName"></param>
        public void ShowHelloORDModelExplorer(ZenmenexData.RailWayProjectName keyinName)
        {
            // The field is static, so the new form created below reads it in its Load event
            // through CreateTree. When the open panel is reused instead, the new value takes
            // effect only at the next refresh.
            projectName = keyinName;
            #region 平立面窗口
            // In a 2D active model a VBA macro is run by keyin before the panel is shown.
            if (!Bentley.MstnPlatformNET.Session.Instance.GetActiveDgnModel().Is3d)
            {
                Bentley.MstnPlatformNET.Session.Instance.Keyin("vba run TwoView3D");
            }
            #endregion
            // An open, undisposed panel is expanded and focused instead of building a second one.
            if (sInstance != null && !sInstance.IsDisposed && sInstance.mWindowContent != null)
            {
                sInstance.mWindowContent.AutoHideExpand();
                sInstance.mWindowContent.Focus();
                return;
            }
            // Docking this fresh form raises its Load event, which builds the tree for
            // projectName.
            sInstance = new ModelExplorer();
            WindowManager wm = WindowManager.GetForMicroStation();
            // The form's Name and Text serve as the docked panel's key and title. The panel docks
            // on the left and cannot dock horizontally.
            sInstance.mWindowContent = wm.DockPanel(sInstance, sInstance.Name, sInstance.Text, DockLocation.Left);
            sInstance.mWindowContent.CanDockHorizontally = false;
        }
        /// <summary>
        /// Finds and highlights the tree node whose element Tag has the same ID as the given
        /// element, searching below each top-level node. Top-level nodes themselves are not
        /// compared.
        /// </summary>
        public void HiliteTreeView(Bentley.DgnPlatformNET.Elements.Element cursorEle)
        {
            // The current selection is handed down so its highlight colors can be cleared when a
            // match is found.
            TreeNode selNode = treeView1.SelectedNode;
            foreach (TreeNode tn in treeView1.Nodes)
            {
                FindEvery(tn, cursorEle, selNode);
            }
        }

        /// <summary>
        /// Depth-first search of tn's descendants. A match returns from that level only, and
        /// callers above go on with their remaining children. selNode is passed by value, so a
        /// reassignment inside one call is not seen by its callers.
        /// </summary>
        private void FindEvery(TreeNode tn, Bentley.DgnPlatformNET.Elements.Element cursorEle, TreeNode selNode)
        {
            foreach (var item in tn.Nodes)
            {
                TreeNode childNode = item as TreeNode;
                // A Tag holds either a COM element or a DgnPlatform element. Both kinds of ID are
                // compared as long against the cursor element's ID.
                Element comEle = childNode.Tag as Element;
                Bentley.DgnPlatformNET.Elements.Element dgnEle = childNode.Tag as Bentley.DgnPlatformNET.Elements.Element;
                if (comEle != null)
                {
                    long eleid = comEle.ID;
                    if (eleid == (long)cursorEle.ElementId)
                    {
                        if (selNode != null)
                        {
                            selNode.BackColor = Color.Empty;
                            selNode.ForeColor = Color.Black;
                        }
                        // Assigning SelectedNode raises AfterSelect, whose ClicktreeView clears
                        // colors first. The colors set just after it therefore remain.
                        selNode = childNode;
                        treeView1.SelectedNode = selNode;                      
                        selNode.BackColor = Color.CornflowerBlue;
                        selNode.ForeColor = Color.White;
                        if (selNode.Parent != null)
                        {
                            // Expanding the parent makes the found node visible.
                            selNode.Parent.Expand();
                        }
                        return;
                    }
                }
                else if (dgnEle != null)
                {
                    long eleid = (long)dgnEle.ElementId;
                    if (eleid == (long)cursorEle.ElementId)
                    {
                        if (selNode != null)
                        {
                            selNode.BackColor = Color.Empty;
                            selNode.ForeColor = Color.Black;
                        }
                        selNode = childNode;
                        treeView1.SelectedNode = selNode;
                        selNode.BackColor = Color.CornflowerBlue;
                        selNode.ForeColor = Color.White;
                        if (selNode.Parent != null)
                        {
                            selNode.Parent.Expand();
                        }
                        return;
                    }
                }
                // Reached only when this child did not match. Its subtree is then searched the
                // same way.
                if (childNode.Nodes.Count > 0)
                {
                    FindEvery(childNode, cursorEle, selNode);
                }
            }
        }
        //the form load evnet create tree view
        private void HelloORDModelExplorer_Load(object sender, EventArgs e)
        {
            // Checkboxes and owner drawing are set at load rather than in InitializeComponent.
            // DrawNode then hides the checkboxes of top-level nodes.
            treeView1.CheckBoxes = true;
            treeView1.ShowLines = true;
            // OwnerDrawAll raises DrawNode for every node. The handler still lets the system draw
            // and uses the event only to hide root checkboxes.
            treeView1.DrawMode = TreeViewDrawMode.OwnerDrawAll;
            treeView1.DrawNode += treeView1_DrawNode;
            RefreshTree();
        }
        //Refresh button click event
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            RefreshTree();
        }

        /// <summary>
        /// Rebuilds the tree for the current projectName and refills allNodes. Other handlers also
        /// call it as their recovery step after an exception.
        /// </summary>
        public void RefreshTree()
        {
            #region 平立面窗口
            // In a 2D model, view 2 is turned on and made the active viewport before the tree is
            // rebuilt.
            if (!Bentley.MstnPlatformNET.Session.Instance.GetActiveDgnModel().Is3d)
            {
                Bentley.MstnPlatformNET.Session.Instance.Keyin("VIEW ON " + 2);
                SetActiveViewPortTool.SetViewport(2);
            }
            #endregion
            CreateTree();
            // allNodes is cleared after CreateTree, so it holds only the new tree's nodes,
            // collected in pre-order.
            allNodes.Clear();
            foreach (TreeNode tn in treeView1.Nodes)
            {
                CollectNodes(tn);
            }
        }

        /// <summary>
        /// Adds the node at the top level of treeView1, not under any caller's root. The node
        /// starts checked, with one child per alignment.
        /// </summary>
        private void CreateSegAlignmentTreeNode(string nodeName)
        {
            TreeNode segNode = new TreeNode(nodeName);
            treeView1.Nodes.Add(segNode);
            segNode.Checked = true;
            CreateLayerAlignmentTreeNode(segNode);
        }
        private void CreateLayerAlignmentTreeNode(TreeNode segNode)
        {
            // Alignments come from BELLEROUtil. An empty list leaves the node with no children.
            List<Bentley.CifNET.GeometryModel.SDK.Alignment> aliList = BELLEROUtil.GetAllAlignment();
            int lineNum = 1;
            foreach (Alignment aliEle in aliList)
            {
                string description = string.Empty;
                // Labels are numbered in list order from 1. For example, three alignments get
                // labels ending in 1, 2 and 3.
                TreeNode linenode = new TreeNode("铁路路线" + lineNum);
                linenode.Checked = true;
                // The Alignment Tag is what ClicktreeView and GetAlignmentFromNode look for.
                linenode.Tag = aliEle;
                // Starts empty. The append menu is the only shown way to fill it.
                linenode.ToolTipText = description;
                segNode.Nodes.Add(linenode);
                lineNum++;
            }
        }

        /// <summary>
        /// Builds one section node for a level name. The node is tagged with the Level so
        /// AfterCheck can toggle the level's display and GetElementFromNode can find it by level
        /// name.
        /// </summary>
        private void CreateSegTreeNode(TreeNode rootNode, string levelName, string nodeName)
        {
            Level level = Zenmenex.Kernel.LevelUtil.GetOrCreateLevel(levelName);
            TreeNode segNode = new TreeNode(nodeName);
            segNode.Tag = level;
            rootNode.Nodes.Add(segNode);
            // The checkbox starts in line with the level's current display state.
            if (level.IsDisplayed)
            {
                segNode.Checked = true;
            }
            else
            {
                segNode.Checked = false;
            }
            // Only the node labelled 土石方工程 gets three extra child nodes, each for its own level.
            // These are placed before the node's own element nodes.
            if(nodeName == "土石方工程")
            {
                //construct subtree of "土石方"
                Level layer = Zenmenex.Kernel.LevelUtil.GetOrCreateLevel("RoadSurface");
                CreateSegTreeChildNode(segNode, layer, "基床表层");

                layer = Zenmenex.Kernel.LevelUtil.GetOrCreateLevel("StationRoadSurface");
                CreateSegTreeChildNode(segNode, layer, "车站基床表层");

                layer = Zenmenex.Kernel.LevelUtil.GetOrCreateLevel("StationRoadBottom");
                CreateSegTreeChildNode(segNode, layer, "车站基床底层");
            }
            // Element nodes for the section's own level are added after any child level nodes.
            CreateLayerTreeNode(segNode, level);
            // A section with no children is dropped, so a level with no elements, and no kept
            // child levels, does not appear.
            if(segNode.Nodes.Count == 0)
            {
                rootNode.Nodes.Remove(segNode);
            }
        }

        /// <summary>
        /// Does for one child level what CreateSegTreeNode does: sets the check from the display
        /// state, adds element children and removes the node if it stays empty.
        /// </summary>
        private void CreateSegTreeChildNode(TreeNode parentNode,Level level,string nodeName)
        {           
            TreeNode segNode = new TreeNode(nodeName);
            segNode.Tag = level;
            parentNode.Nodes.Add(segNode);
            if (level.IsDisplayed)
            {
                segNode.Checked = true;
            }
            else
            {
                segNode.Checked = false;
            }

            CreateLayerTreeNode(segNode, level);

            if (segNode.Nodes.Count == 0)
            {
                parentNode.Nodes.Remove(segNode);
            }
        }

        /// <summary>
        /// Walks every model in the active file, loading each one as a root model. It adds a node
        /// for each graphic element whose LevelId matches the level.
        /// </summary>
        private void CreateLayerTreeNode2(TreeNode segNode, Level level)
        {
            DgnFile dgnFile = Session.Instance.GetActiveDgnFile();
            // The level is looked up by name in the file's level cache so its LevelId can be
            // compared with each element's.
            LevelHandle levelHandle = dgnFile.GetLevelCache().GetLevelByName(level.Name);
            ModelIndexCollection modelIndexCollection = dgnFile.GetModelIndexCollection();
            foreach (ModelIndex modelIndex in modelIndexCollection)
            {
                StatusInt status = StatusInt.Success;
                GraphicElementCollection eleCollection = dgnFile.LoadRootModelById(out status, (ModelId)modelIndex.Id).GetGraphicElements();
                foreach (Bentley.DgnPlatformNET.Elements.Element ele in eleCollection)
                {
                    if (ele.LevelId == levelHandle.LevelId)
                    {
                        string nodeName = string.Empty;
                        // A cell whose name parses as a RoadSubgradName is labelled with that
                        // enum's description, and any other cell keeps an empty label. Elements
                        // that are not cells are labelled with their type name.
                        if (ele is CellHeaderElement)
                        {
                            ZenmenexData.RoadSubgradName subName;
                            if (Enum.TryParse((ele as CellHeaderElement).CellName, out subName))
                            {
                                nodeName = SelectUtil.GetDescriptionByEnum(subName);
                            }
                        }
                        else
                        {
                            nodeName = ele.TypeName.ToString();
                        }
                        TreeNode newNode = new TreeNode(nodeName);
                        newNode.Checked = true;
                        newNode.Tag = ele;
                        segNode.Nodes.Add(newNode);
                        // An invisible element is made visible. Its original is re-read from the
                        // native element and model refs, then the edited copy replaces it in the
                        // model.
                        if (ele.IsInvisible)
                        {
                            Bentley.DgnPlatformNET.Elements.Element nativeEle = Bentley.DgnPlatformNET.Elements.Element.GetFromElementRefAndModelRef(ele.GetNativeElementRef(), ele.GetNativeDgnModelRef());
                            ele.IsInvisible = false;
                            ele.ReplaceInModel(nativeEle);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds nodes the same way as CreateLayerTreeNode2, but only over the elements of
        /// GeometryHelper.DgnModel3d.
        /// </summary>
        private void CreateLayerTreeNode3(TreeNode segNode, Level level)
        {
            FileLevelCache fileCache = Session.Instance.GetActiveDgnFile().GetLevelCache();
            LevelHandle levelHandle = fileCache.GetLevelByName(level.Name);
            foreach (var ele in GeometryHelper.DgnModel3d.GetElements())
            {
                LevelHandle mylevelHandle = fileCache.GetLevel(ele.LevelId);
                string mylevelName = string.Empty;
                if (mylevelHandle != null)
                {
                    mylevelName = mylevelHandle.Name;
                }
                if (ele.LevelId == levelHandle.LevelId)
                {
                    string nodeName = string.Empty;
                    if (ele is CellHeaderElement)
                    {
                        ZenmenexData.RoadSubgradName subName;
                        if (Enum.TryParse((ele as CellHeaderElement).CellName, out subName))
                        {
                            nodeName = SelectUtil.GetDescriptionByEnum(subName);
                        }
                    }
                    else
                    {
                        nodeName = ele.TypeName.ToString();
                    }
                    TreeNode newNode = new TreeNode(nodeName);
                    newNode.Checked = true;
                    newNode.Tag = ele;
                    segNode.Nodes.Add(newNode);
                    if (ele.IsInvisible)
                    {
                        Bentley.DgnPlatformNET.Elements.Element nativeEle = Bentley.DgnPlatformNET.Elements.Element.GetFromElementRefAndModelRef(ele.GetNativeElementRef(), ele.GetNativeDgnModelRef());
                        ele.IsInvisible = false;
                        ele.ReplaceInModel(nativeEle);
                    }
                }
            }
        }

        /// <summary>
        /// Scans the active model through COM for the level and names each node from the element's
        /// property names.
        /// </summary>
        private void CreateLayerTreeNode4(TreeNode segNode, Level level)
        {
            Bentley.Interop.MicroStationDGN.ElementScanCriteria sc = new Bentley.Interop.MicroStationDGN.ElementScanCriteriaClass();
            sc.ExcludeAllLevels();
            sc.IncludeLevel(level);
            // The criteria exclude every level and then include only this one, so the scan returns
            // just this level's elements.
            var elements = GeneralUtil.ComApp.ActiveModelReference.Scan(sc).BuildArrayFromContents();

            foreach (Element ele in elements)
            {
                Bentley.DgnPlatformNET.Elements.Element dgnEle = SelectUtil.getElementFromID((int)ele.ID);
                List<string> propertyNames = SelectUtil.GetPropertiesFromElement(dgnEle);
                string nodeName = GetNodeName(propertyNames);
                // With no matching property, the element's named group is tried. Without a named
                // group, the COM element type is used as the label.
                if (nodeName == string.Empty)
                {
                    var mainModel = GeometryHelper.DgnModel3d;
                    Bentley.DgnPlatformNET.Elements.Element nameGroup = NameGroupHelper.GetNameGroupElement(mainModel, dgnEle);
                    if (nameGroup != null)
                    {
                        propertyNames = SelectUtil.GetPropertiesFromElement(nameGroup);
                        if (nameGroup != null)
                        {
                            nodeName = GetNodeName(propertyNames);
                        }
                    }
                    else
                    {
                        nodeName = ele.Type.ToString();
                    }
                }                
                // An empty name ends the method, so elements later in the scan get no nodes.
                if(nodeName == string.Empty)
                {
                    return;
                }
                TreeNode newNode = new TreeNode(nodeName);
                newNode.Checked = true;
                newNode.Tag = ele;
                segNode.Nodes.Add(newNode);
                // Hidden elements are shown and rewritten, so each node starts checked in step
                // with the model.
                if (ele.IsHidden)
                {
                    ele.IsHidden = false;
                    ele.Rewrite();
                }
            }
        }
        /// <summary>
        /// Element callback with the shape (element, model ref) returning StatusInt. Each call
        /// appends the element to eles and returns Success.
        /// </summary>
        private StatusInt Scan(Bentley.DgnPlatformNET.Elements.Element element, DgnModelRef modelRef)
        {
            eles.Add(element);
            return StatusInt.Success;
        }

        /// <summary>
        /// Clears the children of the top visible node, then adds one node per cell element on the
        /// slope level. Each node is named by its cell name and tagged with the COM element.
        /// </summary>
        private void RefreshTree0()
        {            
            ElementScanCriteria sc = new ElementScanCriteriaClass();
            Bentley.Interop.MicroStationDGN.Level levelSlope = Zenmenex.Kernel.LevelUtil.GetOrCreateLevel("slope");
            Bentley.Interop.MicroStationDGN.Level levelSubSec = Zenmenex.Kernel.LevelUtil.GetOrCreateLevel("subgradeSec");
            Bentley.Interop.MicroStationDGN.Level levelSubgrade = Zenmenex.Kernel.LevelUtil.GetOrCreateLevel("subgrade");
            sc.ExcludeAllLevels();
            sc.IncludeLevel(levelSlope);
            var elements = GeneralUtil.ComApp.ActiveModelReference.Scan(sc).BuildArrayFromContents();
            // TopNode is the first visible node, which after scrolling is not always the first
            // root.
            TreeNode topNode = treeView1.TopNode;
            topNode.Nodes.Clear();
            foreach (Element ele in elements)
            {
                if (ele is CellElement)
                {
                    CellElement cellele = ele as CellElement;
                    TreeNode node = topNode.Nodes.Add(cellele.Name);
                    node.Tag = ele;
                }
            }
            topNode.Expand();
        }
        /// <summary>
        /// If the property name is the EB object name, the corresponding Chinese name of the property name is returned.
        /// </summary>
        /// <param name="propertyNames"></param>
        /// <returns></returns>
        private static string GetNodeName(List<string> propertyNames)
        {
            // Overwritten by each TryParse call. This starting value is never returned.
            ZenmenexData.RoadSubgradName subName = (ZenmenexData.RoadSubgradName)(-1);
            foreach (string propName in propertyNames)
            {
                // Both spellings of the suffix are stripped before parsing, so a property named
                // XParameter or XParamter is tried as X. The first property that parses wins.
                // Enum.TryParse also accepts number strings, so a property name made only of
                // digits matches too.
                if (Enum.TryParse(propName.Replace("Parameter", "").Replace("Paramter", ""), out subName))
                {
                    return SelectUtil.GetDescriptionByEnum(subName);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Lets Instance and ShowHelloORDModelExplorer build a new form after this one is closed.
        /// </summary>
        private void ModelExplorer_FormClosed(object sender, FormClosedEventArgs e)
        {
            sInstance = null;
        }
        /// <summary>
        /// Select and highlight the element of the selected tree node, zooming the view if requested.
        /// </summary>
        /// <param name="isZoomView"></param>
        private void ClicktreeView(bool isZoomView = false)
        {
            #region 平立面窗口
            // Same 2D-model viewport switch as in RefreshTree.
            if (!Bentley.MstnPlatformNET.Session.Instance.GetActiveDgnModel().Is3d)
            {
                Bentley.MstnPlatformNET.Session.Instance.Keyin("VIEW ON " + 2);
                SetActiveViewPortTool.SetViewport(2);
            }
            #endregion
            Bentley.MstnPlatformNET.Session.Instance.Keyin("update view extended");
            TreeNode node = treeView1.SelectedNode;
            if (node != null)
            {
                // A node without a Tag, such as a group label or a node loaded from XML, changes
                // nothing.
                if (node.Tag != null)
                {
                    // Clears any highlight left by HiliteTreeView or a double-click.
                    if (node.BackColor != Color.Empty)
                    {
                        node.BackColor = Color.Empty;
                        node.ForeColor = Color.Black;
                    }
                    Bentley.DgnPlatformNET.Elements.Element ele = null;
                    // A Tag may be a COM element, a DgnPlatform element or an Alignment. Either
                    // element kind is looked up again through SelectUtil by its ID.
                    Element imodelEle = node.Tag as Element;
                    Bentley.DgnPlatformNET.Elements.Element dgnEle = node.Tag as Bentley.DgnPlatformNET.Elements.Element;
                    if (imodelEle != null)
                    {
                        ele = SelectUtil.getElementFromID((int)imodelEle.ID);
                    }
                    else if (dgnEle != null)
                    {
                        ele = SelectUtil.getElementFromID((int)dgnEle.ElementId);
                    }
                    else
                    {
                        // An alignment selects its 3D linear entity's element and never zooms.
                        Alignment ali = node.Tag as Alignment;
                        if (ali != null)
                        {
                            ele = ali.ActiveLinearEntity3d.Element;
                            isZoomView = false;
                        }
                    }
                    // A Level Tag or a failed lookup ends here, leaving the selection unchanged.
                    if (ele == null) return;
                    if (isZoomView)
                    {
                        ZoomElementView((int)ele.ElementId, GeometryHelper.DgnModel3d);
                    }
                    // The selection is emptied first, so only this element and its matches in the
                    // 2D model's attachments stay selected. HiliteAndFitElement is called with
                    // isZoom false, so only the zoom above applies.
                    SelectionSetManager.EmptyAll();
                    HiliteAndFitElement((long)ele.ElementId, false);
                    SelectionSetManager.AddElement(ele, GeometryHelper.DgnModel3d);
                }
            }
        }
        /// <summary>
        /// Whether the hightlight can fit view or not,default fit view
        /// </summary>
        /// <param name="EleID"></param>
        /// <param name="isZoom"></param>
        public void HiliteAndFitElement(long EleID, bool isZoom = true)
        {
            // Looks up the same element ID in every model attached to the 2D model and adds each
            // hit to the selection set through its attachment.
            var dgnAttachments = GeometryHelper.DgnModel2d.GetDgnAttachments();
            foreach (DgnAttachment attachment in dgnAttachments)
            {
                // An attachment whose model is not available is skipped.
                if (attachment.GetDgnModel() != null)
                {
                    Bentley.DgnPlatformNET.Elements.Element ele = attachment.GetDgnModel().FindElementById((ElementId)EleID);
                    if (ele != null)
                    {
                        // With isZoom true, every attachment that has a hit zooms the view in
                        // turn, so the last hit decides the final view.
                        if (isZoom)
                        {
                            // Zoom the 3d model view
                            ZoomElementView((int)EleID, attachment.GetDgnModel());
                        }
                        SelectionSetManager.AddElement(ele, attachment);
                    }
                }
            }
        }
        /// <summary>
        /// 放大当前模型的视口
        /// </summary>
        /// <param name="delta">视口范围</param>
        /// <param name="rangeElemLow">视口左下角坐标</param>
        private void ZoomViewInActiveModel(DPoint3d delta, DPoint3d rangeElemLow)
        {
            // Nothing happens without an active viewport.
            Bentley.DgnPlatformNET.Viewport viewport = Bentley.MstnPlatformNET.Session.GetActiveViewport();
            if (viewport == null) return;
            int viewNumber = viewport.ViewNumber;

            DgnModel modelMain = Session.Instance.GetActiveDgnModel();
            Bentley.DgnPlatformNET.ViewGroup viewGroup = Session.Instance.GetActiveDgnFile().GetViewGroups().GetActive();

            ViewInformation currentViewInfo = viewGroup.GetViewInformation(viewNumber);
            // The view keeps its rotation but gets the active model as root and a new origin and
            // extent. For example, low (0,0,0) with delta (100,50,10) shows a box starting at the
            // origin and spanning 100 by 50 by 10.
            currentViewInfo.SetRootModel(modelMain);
            DMatrix3d viewRotation = currentViewInfo.Rotation;
            currentViewInfo.SetGeometry(rangeElemLow, delta, viewRotation);
            // The view information is written back, the view group is saved, and only then is that
            // view number's display synchronized.
            viewGroup.SetViewInformation(currentViewInfo, viewNumber);
            viewGroup.SaveChanges();
            viewGroup.SynchViewDisplay(viewNumber, false, true, false);

            Session.Instance.Keyin("update view extended");
        }
        /// <summary>
        /// The tree view double click event
        /// Locates the selected object and zooms the active view.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeView1_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                // Runs with zoom. AfterSelect already ran it without zoom when the node became
                // selected.
                ClicktreeView(true);
            }
            catch (Exception)
            {
                // Any failure rebuilds the tree and skips the highlight below.
                RefreshTree();
                return;
            }
            TreeNode node = treeView1.SelectedNode;
            if (node != null)
            {
                // The highlight marks the located node until a click or a later selection clears
                // it.
                node.BackColor = Color.CornflowerBlue;
                node.ForeColor = Color.White;
            }
        }
        /// <summary>
        /// The event of selecting a tree node highlights the related element
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Runs on every selection change, including those made by MouseDown and
            // HiliteTreeView.
            try
            {
                ClicktreeView();
            }
            catch (Exception)
            {
                // A failure rebuilds the tree, which also resets the selection.
                RefreshTree();
            }
        }
        /// <summary>
        /// The tree view click event.This function is to remove the hightlight of tree node.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeView1_Click(object sender, EventArgs e)
        {
            // Removes any highlight colors from the selected node.
            TreeNode node = treeView1.SelectedNode;
            if (node != null)
            {
                if (node.BackColor != Color.Empty)
                {
                    node.BackColor = Color.Empty;
                    node.ForeColor = Color.Black;
                }
            }
        }
        /// <summary>
        /// The tree view aftercheck event, when checked the item that will be set IsDisplay attribute to be ture or false
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeView1_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // A failure while applying the check rebuilds the tree from the model's current state.
            try
            {
                treeView1_AfterCheckMethod(e);
            }
            catch (Exception)
            {
                RefreshTree();
            }
        }

        private void treeView1_AfterCheckMethod(TreeViewEventArgs e)
        {
            
            TreeNode node = e.Node;
            if (node != null)
            {
            #region 平立面窗口
            if (!Bentley.MstnPlatformNET.Session.Instance.GetActiveDgnModel().Is3d)
            {
                Bentley.MstnPlatformNET.Session.Instance.Keyin("VIEW ON " + 2);
                SetActiveViewPortTool.SetViewport(2);
            }
            #endregion
                Bentley.Interop.MicroStationDGN.Level level = node.Tag as Bentley.Interop.MicroStationDGN.Level;
                // Levels not in use are left alone, so their checkbox can differ from their
                // display state.
                if (level != null && level.IsInUse)
                {
                    if (node.Checked)
                    {
                        level.IsDisplayed = true;
                    }
                    else
                    {
                        level.IsDisplayed = false;
                    }
                }
                // Only COM element Tags are hidden, shown and faded here. DgnPlatform element and
                // Alignment Tags change nothing.
                Bentley.Interop.MicroStationDGN.Element ele = node.Tag as Bentley.Interop.MicroStationDGN.Element;
                if (ele != null)
                {
                    if (node.Checked)
                    {
                        // fadeElement is the single target of the fade. Checking another element
                        // while a fade runs switches the fade to that element without resetting
                        // the value.
                        fadeElement = ele;
                        // The timer is asked to tick every millisecond, and each tick lowers the
                        // transparency by 0.05.
                        this.timer1.Interval = 1;
                        this.timer1.Start();
                        ele.IsHidden = false;
                        ele.Rewrite();
                    }
                    else
                    {
                        // The fade restarts at full transparency only after an uncheck.
                        // Re-checking without an uncheck first continues from whatever value
                        // fadeTransparency holds.
                        fadeTransparency = 1.0;
                        ele.IsHidden = true;
                        ele.Rewrite();
                    }
                }
            #region 平立面窗口
            // The views are updated after any change made above.
            Bentley.MstnPlatformNET.Session.Instance.Keyin("update view extended");
            #endregion
            }
        }

        /// <summary>
        /// Fades the element shown by the last check. fadeTransparency goes down by 0.05 per tick and the
        /// timer stops once it drops below 0. Starting from 1.0 that takes about 21 ticks, and the
        /// last value written is just under zero.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // For example, after an uncheck and a re-check the written values run 0.95, 0.90 and
            // so on. Each tick writes to whichever element was checked last.
            fadeTransparency -= 0.05;
            fadeElement.Transparency = fadeTransparency;
            fadeElement.Rewrite();
            // The value is written before this test, so the last value written is already below
            // zero.
            if (fadeTransparency < 0.0)
            {
                this.timer1.Stop();
            }
        }

        private void treeView1_MouseDown(object sender, MouseEventArgs e)
        {
            // A right-click expands the node under the mouse, gives it the context menu and
            // selects it. Selecting it raises AfterSelect, which selects its element in the model.
            if (e.Button == MouseButtons.Right)
            {
                Point p = new Point(e.X, e.Y);
                TreeNode node = treeView1.GetNodeAt(p);
                if (node != null)
                {
                    node.Expand();
                    node.ContextMenuStrip = contextMenuStrip1;
                    treeView1.SelectedNode = node;
                }
            }
        }

        private void toolStripMenuItemAppend_Click(object sender, EventArgs e)
        {
            AppendInfoForm appendInfoForm = new AppendInfoForm();
            // The dialog starts from the node's current tooltip and writes back only on OK.
            // MouseDown has already set SelectedNode to the right-clicked node.
            appendInfoForm.outInfo = treeView1.SelectedNode.ToolTipText;
            if (DialogResult.OK == appendInfoForm.ShowDialog())
            {
                treeView1.SelectedNode.ToolTipText = appendInfoForm.outInfo;
            }
        }
        /// <summary>
        /// Hide checkboxes in tree view.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeView1_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            // Only root nodes lose their checkbox. The check runs on every draw, so root nodes
            // added later are covered as well.
            if (e.Node.Parent == null)
            {
                HideCheckBox(treeView1, e.Node);
            }
            // The system still draws every node normally.
            e.DrawDefault = true;
        }
        /// <summary>
        /// 隐藏节点的checkbox
        /// </summary>
        /// <param name="tvw"></param>
        /// <param name="node"> 节点</param>
        private void HideCheckBox(TreeView tvw, TreeNode node)
        {
            TVITEM item = new TVITEM();
            item.hItem = node.Handle;
            item.mask = TVIF_STATE;
            item.stateMask = TVIS_STATEIMAGEMASK;
            item.state = 0;
            // The message goes straight to the native tree view by handle, using node.Handle for
            // the item.
            SendMessage(tvw.Handle, TVM_SETITEM, IntPtr.Zero, ref item);
        }
        //drag&drop node events
        private void treeView1_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // The TreeNode itself is the drag data, which DragEnter and DragDrop read back by
            // type.
            DoDragDrop(e.Item, DragDropEffects.Move);
        }
        private void treeView1_DragEnter(object sender, DragEventArgs e)
        {
            // Only a dragged TreeNode is accepted. Any other data shows the no-drop cursor.
            if (e.Data.GetDataPresent(typeof(TreeNode)))
                e.Effect = DragDropEffects.Move;
            else
                e.Effect = DragDropEffects.None;
        }
        private void treeView1_DragDrop(object sender, DragEventArgs e)
        {
            TreeNode dragNode = null;
            if (e.Data.GetDataPresent(typeof(TreeNode)))
            {
                dragNode = (TreeNode)e.Data.GetData(typeof(TreeNode));
            }
            else
                MessageBox.Show("error");
            // The drag event gives screen coordinates, which are converted below before the hit
            // test.
            Position.X = e.X;
            Position.Y = e.Y;
            //turn the Point to Control
            Position = treeView1.PointToClient(Position);
            TreeNode targetNode = treeView1.GetNodeAt(Position);
            // Dropping onto the dragged node itself or onto any of its descendants is refused.
            TreeNode ancestor = targetNode?.Parent;
            while (ancestor != null && ancestor != dragNode) ancestor = ancestor.Parent;
            // For example, dragging node A onto its own child B: walking up from B reaches A, so
            // nothing moves. Dropping A onto an unrelated node C makes A C's last child.
            if (targetNode != null && ancestor != dragNode && targetNode != dragNode)
            {
                dragNode.Remove();                    //节点之间的拖拽仅仅是一次节点的移动，因此要先将拖拽节点移除，然后添加到目的地

                targetNode.Nodes.Add(dragNode);     //在目的节点添加拖拽节点
            }
            // Dropping onto empty space, such as below the last node, moves the dragged node to
            // the top level.
            if (targetNode == null)
            {
                dragNode.Remove();
                treeView1.Nodes.Add(dragNode);
            }
        }
        //读取XML文件
        private void LoadNodesFromXml(XmlNode xmlNode, TreeNodeCollection nodes)
        {
            // Each child of the XML node becomes a tree node, recursively, so the tree's nesting
            // follows the file. Tags, check states and tooltips are not restored.
            foreach (XmlNode childNode in xmlNode.ChildNodes)
            {
                TreeNode treeNode = new TreeNode();
                // Every element must carry Name and Text attributes. A missing attribute throws,
                // and readButton's catch reports it, the tree left as it was.
                treeNode.Name = childNode.Attributes["Name"].Value;
                treeNode.Text = childNode.Attributes["Text"].Value;
                nodes.Add(treeNode);
                LoadNodesFromXml(childNode, treeNode.Nodes);
            }
        }
        /// <summary>
        /// A left double-click turns on label editing for the whole tree and starts editing the
        /// clicked node. LabelEdit stays on afterwards.
        /// </summary>
        private void treeView1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Point p = new Point(e.X, e.Y);
                TreeNode node = treeView1.GetNodeAt(p);
                if (node != null)
                {
                    treeView1.SelectedNode = node;
                    treeView1.LabelEdit = true;
                    treeView1.SelectedNode.BeginEdit();
                }
            }
        }
        //输出xml数据
        private void AppendNodesXml(TreeNode tn, StringBuilder sb)
        {
            // Writes the children in pre-order, each as a start tag, then its own children, then a
            // close tag. For example, a child C with a grandchild G gives <Node C><Node
            // G></Node></Node>.
            System.Collections.IEnumerator ienum = tn.Nodes.GetEnumerator();
            while (ienum.MoveNext())
            {
                TreeNode cnode = (TreeNode)ienum.Current;
                sb.Append(GetXmlStartTag(cnode));
                if (cnode.Nodes.Count > 0)
                {
                    this.AppendNodesXml(cnode, sb);
                }
                sb.Append("</Node>");
            }

        }
        private string GetXmlStartTag(TreeNode node)
        {
            // SecurityElement.Escape turns <, >, &, " and ' into entities. For example, a Text of
            // a&b is written as a&amp;b, and XmlDocument reads it back as a&b.
            return "<Node Name=\"" + System.Security.SecurityElement.Escape(node.Name) + "\" Text=\"" + System.Security.SecurityElement.Escape(node.Text) + "\" >";
        }
        private void addTreeNode_Click(object sender, EventArgs e)
        {
            try
            {
                // With no selected node the exception is swallowed and nothing is added. The
                // delete and add-root handlers below swallow failures the same way.
                treeView1.SelectedNode.Nodes.Add("新建子节点");
            }
            catch (Exception)
            { }
        }

        private void deleteTreeNode_Click(object sender, EventArgs e)
        {
            try
            {
                treeView1.SelectedNode.Remove();
            }
            catch (Exception)
            { }
        }

        private void addRootTreeNode_Click(object sender, EventArgs e)
        {
            try
            {
                treeView1.Nodes.Add("新建根节点");
            }
            catch (Exception)
            { }

        }

        private void saveButton_Click(object sender, EventArgs e)
        {

            try
            {
                // The shared builder is emptied, so each save starts a fresh document.
                sb.Remove(0, sb.Length);
                //将xml文件头组合并写到文件中       
                sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                //构造xml文档根头
                sb.Append("<Tree>");
                //遍历控制树
                foreach (TreeNode node in treeView1.Nodes)
                {
                    // Each top-level node is written as its start tag, then all its descendants,
                    // then its close tag.
                    sb.Append(GetXmlStartTag(node));
                    //解析父节点
                    AppendNodesXml(node, sb);
                    sb.Append("</Node>");
                }
                //构造xml文件根结束标记
                sb.Append("</Tree>");
                //创建一个文件流写入字符串
                System.IO.StreamWriter sw = new System.IO.StreamWriter("TreeXml.xml", false, System.Text.Encoding.UTF8);
                //保存xml文件
                sw.Write(sb.ToString());
                //关闭文件
                sw.Close();
            }
            catch (Exception ex)
            {
                // The error message is shown, and the file may be partly written.
                MessageBox.Show("保存失败：" + ex.Message);
            }
        }

        private void readButton_Click(object sender, EventArgs e)
        {

            try
            {
                // The relative file name is resolved against the process's current directory, the
                // same place save writes to. A missing file returns silently.
                if (!System.IO.File.Exists("TreeXml.xml"))
                {
                    return;
                }
                // With no resolver set, the document does not fetch external resources such as a
                // referenced DTD.
                doc.XmlResolver = null;
                doc.Load("TreeXml.xml");
                // The nodes are read under a detached node first, so a load that fails leaves the
                // tree as it was.
                TreeNode loaded = new TreeNode();
                LoadNodesFromXml(doc.DocumentElement, loaded.Nodes);
                // The nodes are copied out and detached from the holder, because a TreeNode that
                // is already in one collection cannot be added to another.
                TreeNode[] loadedNodes = new TreeNode[loaded.Nodes.Count];
                loaded.Nodes.CopyTo(loadedNodes, 0);
                loaded.Nodes.Clear();
                treeView1.Nodes.Clear();
                treeView1.Nodes.AddRange(loadedNodes);
                // TopNode is null when the file holds no nodes, which leaves nothing to expand.
                treeView1.TopNode?.Expand();
            }
            catch (Exception ex)
            {
                // The error message is shown, and the tree is unchanged.
                MessageBox.Show("读取失败：" + ex.Message);
            }
        }
        /// <summary>
        /// Create the layer node on segment node.
        /// </summary>
        /// <param name="segNode"></param>
        /// <param name="level"></param>
        private void CreateLayerTreeNode(TreeNode segNode, Level level)
        {
            // Scans only this level in the active model through COM, the same way
            // CreateLayerTreeNode4 does.
            Bentley.Interop.MicroStationDGN.ElementScanCriteria sc = new Bentley.Interop.MicroStationDGN.ElementScanCriteriaClass();
            sc.ExcludeAllLevels();
            sc.IncludeLevel(level);
            var elements = GeneralUtil.ComApp.ActiveModelReference.Scan(sc).BuildArrayFromContents();

            foreach (Element ele in elements)
            {
                
                // Each COM element is looked up by ID. An element with no DgnPlatform match gets
                // no node.
                Bentley.DgnPlatformNET.Elements.Element dgnEle = SelectUtil.getElementFromID((int)ele.ID);
                if (dgnEle != null)
                {
                    string cellName;
                    ZenmenexData.RoadSubgradName subName;
                    string description = string.Empty;
                    // GetEnum also supplies cellName, which becomes the node's label.
                    if (BELLEROUtil.GetEnum(dgnEle, out subName, out cellName))
                    {
                        SubgradeBaseEntity basicParam = BELLEROUtil.GetSecBasicParam(subName, dgnEle);
                        // Needs at least two stations and shows the first and last. For example,
                        // stations [100, 250, 400] give a start of 100 and an end of 400. A single
                        // station adds nothing here.
                        if (basicParam != null && basicParam.Stations.Count > 1)
                        {
                            description += "起点桩号 = " + basicParam.Stations.First().ToString() + ";";
                            description += "终点桩号 = " + basicParam.Stations.Last().ToString() + ";";
                        }
                    }
                    // The fallbacks are tried in order: the earth fill-and-cut stations, then a
                    // single section station.
                    if (description == string.Empty)
                    {
                        var earth = ECClassHandler.GetMainInfoObject<ZenmenexData.SubgradeEarthFillAndCutParamter>(dgnEle);
                        if (earth != null && earth.Stations.Count > 1)
                        {
                            description += "起点桩号 = " + earth.Stations.First().ToString() + ";";
                            description += "终点桩号 = " + earth.Stations.Last().ToString() + ";";
                        }
                        if (description == string.Empty)
                        {
                            var bzSec = ECClassHandler.GetMainInfoObject<ZenmenexData.SecSectionParam>(dgnEle);
                            if (bzSec != null)
                            {
                                description += "桩号 = " + bzSec.Station.ToString() + ";";
                            }
                        }
                    }
                    TreeNode newNode = new TreeNode(cellName);
                    newNode.Checked = true;
                    newNode.Tag = ele;
                    newNode.ToolTipText = description;
                    segNode.Nodes.Add(newNode);
                    // Hidden elements are shown and rewritten, so the checked node matches what
                    // the model displays.
                    if (ele.IsHidden)
                    {
                        ele.IsHidden = false;
                        ele.Rewrite();
                    }
                }

            }
        }
        /// <summary>
        /// Flat pre-order list of every node. RefreshTree refills it, and GetAlignmentFromNode and
        /// GetElementFromNode read it.
        /// </summary>
        List<TreeNode> allNodes = new List<TreeNode>();
        private void CollectNodes(TreeNode tn)
        {
            allNodes.Add(tn);
            foreach (TreeNode p in tn.Nodes)
            {
                CollectNodes(p);
            }
        }
        /// <summary>
        /// Get the alignment from tree view.
        /// </summary>
        public List<Alignment> GetAlignmentFromNode()
        {
            // Fewer than two cached nodes triggers a rebuild. For example, a cache holding only
            // one root node is rebuilt, while one holding a root and a child is used as it is.
            if (allNodes.Count<2)
            {
                RefreshTree();
                allNodes.Clear();
                foreach (TreeNode tn in treeView1.Nodes)
                {
                    CollectNodes(tn);
                }
            }
            List<Alignment> aliList = new List<Alignment>();
            // The list is in pre-order, so alignments come back in the same order as their
            // numbered nodes.
            foreach (TreeNode node in allNodes)
            {
                Alignment ali = node.Tag as Alignment;
                if (ali != null)
                {
                    aliList.Add(ali);
                }
            }
            return aliList;
        }
        /// <summary>
        /// Get the elements from tree view with inputting the node name.
        /// </summary>
        /// <returns></returns>
        public List<Bentley.DgnPlatformNET.Elements.Element> GetElementFromNode(string nodeName)
        {
            if (allNodes.Count < 2)
            {
                RefreshTree();
                allNodes.Clear();
                foreach (TreeNode tn in treeView1.Nodes)
                {
                    CollectNodes(tn);
                }
            }
            List<Bentley.DgnPlatformNET.Elements.Element> eleList = new List<Bentley.DgnPlatformNET.Elements.Element>();
            foreach (TreeNode node in allNodes)
            {
                Level level = node.Tag as Level;
                // Matched by the Level's name, such as earth, not by the node's label. The first
                // matching node wins.
                if (level != null && level.Name == nodeName)
                {
                    eleList = FindElementFromNode(node);
                    break;
                }
            }
            return eleList;
        }

        private List<Bentley.DgnPlatformNET.Elements.Element> FindElementFromNode(TreeNode node)
        {
            List<Bentley.DgnPlatformNET.Elements.Element> elements = new List<Bentley.DgnPlatformNET.Elements.Element>();
            // Only direct children with COM element Tags are collected. Child level nodes, such as
            // the three under 土石方工程, and their elements are not included.
            foreach (var item in node.Nodes)
            {
                TreeNode childNode = item as TreeNode;
                Element comEle = childNode.Tag as Element;
                if (comEle != null)
                {
                    Bentley.DgnPlatformNET.Elements.Element dgnEle = SelectUtil.getElementFromID((int)comEle.ID);
                    elements.Add(dgnEle);
                }
            }
            return elements;
        }

        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            // ZenmenexTreeNode.clear_emptyNamedGroup runs on the active model, then the tree is
            // rebuilt so it shows the model's state afterwards.
            ZenmenexTreeNode.clear_emptyNamedGroup(Session.Instance.GetActiveDgnModel());
            RefreshTree();
        }

        
    }
}
