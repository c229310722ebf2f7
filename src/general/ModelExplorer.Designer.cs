using System.Windows.Forms;
using Bentley.DgnPlatformNET;
using Bentley.MstnPlatformNET;
using Zenmenex.Kernel;
using Zenmenex.Kernel.EC;

namespace general
{
    partial class ModelExplorer
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.ToolStripButton toolStripButton1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton readButton;
        private System.Windows.Forms.ToolStripButton saveButton;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemAppend;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.ToolStripButton toolStripButton2;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("自定对象根结点");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModelExplorer));
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.readButton = new System.Windows.Forms.ToolStripButton();
            this.saveButton = new System.Windows.Forms.ToolStripButton();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemAppend = new System.Windows.Forms.ToolStripMenuItem();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeView1
            // 
            this.treeView1.AllowDrop = true;
            this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView1.Location = new System.Drawing.Point(0, 38);
            this.treeView1.Name = "treeView1";
            treeNode1.Name = "HelloORDRoot";
            treeNode1.Text = "自定对象根结点";
            this.treeView1.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode1});
            this.treeView1.Size = new System.Drawing.Size(270, 535);
            this.treeView1.TabIndex = 0;
            this.treeView1.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterCheck);
            this.treeView1.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.treeView1_ItemDrag);
            this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
            this.treeView1.Click += new System.EventHandler(this.treeView1_Click);
            this.treeView1.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeView1_DragDrop);
            this.treeView1.DragEnter += new System.Windows.Forms.DragEventHandler(this.treeView1_DragEnter);
            this.treeView1.DoubleClick += new System.EventHandler(this.treeView1_DoubleClick);
            this.treeView1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeView1_MouseDown);
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new System.Drawing.Size(50, 33);
            this.toolStripButton1.Text = "刷新";
            this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton1,
            this.readButton,
            this.saveButton,
            this.toolStripButton2});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Padding = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.toolStrip1.Size = new System.Drawing.Size(270, 38);
            this.toolStrip1.TabIndex = 1;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // readButton
            // 
            this.readButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.readButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.readButton.Name = "readButton";
            this.readButton.Size = new System.Drawing.Size(50, 33);
            this.readButton.Text = "导入";
            this.readButton.Click += new System.EventHandler(this.readButton_Click);
            // 
            // saveButton
            // 
            this.saveButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.saveButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(50, 33);
            this.saveButton.Text = "保存";
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemAppend});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(153, 34);
            // 
            // toolStripMenuItemAppend
            // 
            this.toolStripMenuItemAppend.Name = "toolStripMenuItemAppend";
            this.toolStripMenuItemAppend.Size = new System.Drawing.Size(152, 30);
            this.toolStripMenuItemAppend.Text = "信息附加";
            this.toolStripMenuItemAppend.Click += new System.EventHandler(this.toolStripMenuItemAppend_Click);
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton2.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton2.Image")));
            this.toolStripButton2.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Size = new System.Drawing.Size(50, 33);
            this.toolStripButton2.Text = "清理";
            this.toolStripButton2.Click += new System.EventHandler(this.toolStripButton2_Click);
            // 
            // ModelExplorer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(270, 573);
            this.Controls.Add(this.treeView1);
            this.Controls.Add(this.toolStrip1);
            this.Name = "ModelExplorer";
            this.Text = "项目结构树";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ModelExplorer_FormClosed);
            this.Load += new System.EventHandler(this.HelloORDModelExplorer_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        /// <summary>
        /// Create the tree node according to different condition.
        /// </summary>
        private void CreateTree()
        {
            treeView1.Nodes.Clear();
            switch (projectName)
            {
                case ZenmenexData.RailWayProjectName.站场:
                    CreateStationTree();
                    break;
                case ZenmenexData.RailWayProjectName.路基:
                    CreateSubgradeTree();
                    break;
                case ZenmenexData.RailWayProjectName.或权线:
                    CreateBridgeTree();
                    break;
                default:
                    break;
            }
        }

        private void CreateBridgeTree()
        {
            TreeNode node = new TreeNode("桥梁工程");
            treeView1.Nodes.Clear();
            treeView1.Nodes.Add(node);
            NamedGroupCollection nameGroupCollection = new NamedGroupCollection(Session.Instance.GetActiveDgnModel());
            var enumerator2 = nameGroupCollection.GetEnumerator();
            while (enumerator2.MoveNext())
            {
                Bentley.DgnPlatformNET.NamedGroup namedGroup = enumerator2.Current;
                Bentley.DgnPlatformNET.Elements.Element ele = namedGroup.GetElement();
                if (ele != null)
                {
                    Zenmenex.Resource.Data.ZENMENEXBaseEntity baseEntity = ECClassHandler.GetMainInfoObject<Zenmenex.Resource.Data.ZENMENEXBaseEntity>(ele);
                    if (baseEntity != null && baseEntity.linknode_name != "")
                    {
                        TreeNode groupNode = new TreeNode();
                        ZenmenexTreeNode.gen_NameGroupTreeNode(namedGroup, ref groupNode);
                        node.Nodes.Add(groupNode);
                    }
                }
            }
            node.Expand();
        }

        private void CreateSubgradeTree()
        {
            TreeNode rootNode = new TreeNode("铁路工程");
            treeView1.Nodes.Add(rootNode);
            CreateSegAlignmentTreeNode("路线");
            //construct subtree of "断面"
            CreateSegTreeNode(rootNode, "subgradeSec", "断面");
            CreateSegTreeNode(rootNode, "earth", "土石方工程");
            CreateSegTreeNode(rootNode, "slope", "边坡防护");
            CreateSegTreeNode(rootNode, "Foundation", "地基处理");
            CreateSegTreeNode(rootNode, "water", "排水工程");
            CreateSegTreeNode(rootNode, "subgrade", "支挡工程");
            CreateSegTreeNode(rootNode, "slopeStation", "站台");
            CreateSegTreeNode(rootNode, "MidDitchStation", "线间槽");
            CreateSegTreeNode(rootNode, "StationDrainageDitchLevel", "线间排水沟");
            CreateSegTreeNode(rootNode, "SideDitchStation", "站台边沟");
            CreateSegTreeNode(rootNode, "SiteField", "场坪");
            CreateSegTreeNode(rootNode, "StationWater", "站场排水");
            CreateSegTreeNode(rootNode, "IndependentField", "独立场坪");
            rootNode.Expand();
            if(rootNode.LastNode != null)
            {
                rootNode.LastNode.Expand();
            }
        }
        /// <summary>
        /// Newly created child node.
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="groupName"></param>
        /// <param name="itemName"></param>
        private void CreateNextNode(TreeNode parentNode, string groupName, string itemName)
        {
            TreeNode groupNode = new TreeNode(groupName + "1");
            parentNode.Nodes.Add(groupNode);
            TreeNode itemNode = new TreeNode(itemName + "1");
            groupNode.Nodes.Add(itemNode);
            itemNode = new TreeNode(itemName + "2");
            groupNode.Nodes.Add(itemNode);
            groupNode = new TreeNode(groupName + "2");
            parentNode.Nodes.Add(groupNode);
            itemNode = new TreeNode(itemName + "1");
            groupNode.Nodes.Add(itemNode);
            itemNode = new TreeNode(itemName + "2");
            groupNode.Nodes.Add(itemNode);
        }
        /// <summary>
        /// Create tree node on station project.
        /// </summary>
        private void CreateStationTree()
        {
            TreeNode rootNode = new TreeNode("站场");
            treeView1.Nodes.Add(rootNode);
            //construct subtree of "xx车站"
            TreeNode fourthNode = new TreeNode("XX车站");
            rootNode.Nodes.Add(fourthNode);
            //construct subtree of "xx土石方"
            TreeNode fifthNode = new TreeNode("站场土石方工程");
            fourthNode.Nodes.Add(fifthNode);
            //construct subtree of "基床表层"
            TreeNode sixthNode = new TreeNode("基床表层");
            fifthNode.Nodes.Add(sixthNode);
            CreateNextNode(sixthNode, "股道", "表层实体");
            //construct subtree of "基床底层"
            sixthNode = new TreeNode("基床底层");
            fifthNode.Nodes.Add(sixthNode);
            CreateNextNode(sixthNode, "股道", "底层实体");
            //construct subtree of "本体土石方"
            sixthNode = new TreeNode("本体土石方");
            fifthNode.Nodes.Add(sixthNode);
            CreateNextNode(sixthNode, "股道", "本体实体");
            //construct subtree of "站台土石方"
            sixthNode = new TreeNode("站台土石方");
            fifthNode.Nodes.Add(sixthNode);
            CreateNextNode(sixthNode, "站台", "站台土石方实体");
            //construct subtree of "场坪土石方"
            sixthNode = new TreeNode("场坪土石方");
            fifthNode.Nodes.Add(sixthNode);
            CreateNextNode(sixthNode, "场坪", "场坪土石方实体");
            //construct subtree of "过渡段"
            sixthNode = new TreeNode("过渡段");
            fifthNode.Nodes.Add(sixthNode);
            //construct subtree of "挖方"
            sixthNode = new TreeNode("挖方");
            fifthNode.Nodes.Add(sixthNode);
        }
    }
}
