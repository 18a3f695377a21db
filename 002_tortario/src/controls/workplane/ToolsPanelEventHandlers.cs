/*
 * Holds the event argument types for the tool panels, plus TreeItemState, a mutable record of a
 * workspace tree item's hole flag, visibility, level, key, name and linked shape item keys.
 */
using System;
using System.Collections.Generic;

namespace tortario.controls.workplane
{
    //3D對齊設定分類事件
    public class Align3dModeEventArgs : EventArgs
    {
        private string axis;
        private Align3dMode align;
        private Align3dMode alignY;
        private Align3dMode alignZ;

        /// <summary>
        /// Stores the axis name and alignment, which GetAxis and GetAlign return unchanged to
        /// handlers.
        /// </summary>
        public Align3dModeEventArgs(string axis, Align3dMode align)
        {
            this.axis = axis;
            this.align = align;
        }

        public Align3dMode GetAlign()
        {
            return this.align;
        }

        public string GetAxis()
        {
            return this.axis;
        }
    }

    //工具分類按鈕事件
    public class ToolsModeEventArgs : EventArgs
    {
        private ToolsMode mode;

        /// <summary>
        /// Carries the mode that Tools3dPanel passes with ToolsModeSelected, and GetMode returns
        /// it.
        /// </summary>
        public ToolsModeEventArgs(ToolsMode mode)
        {
            this.mode = mode;
        }

        public ToolsMode GetMode()
        {
            return this.mode;
        }
    }

    /// <summary>
    /// WorkspaceTreeItemが持つ状態
    /// </summary>
    public class TreeItemState
    {
        //穴部品か
        public bool IsHole { get; set; }
        //表示状態か
        public bool IsVisible { get; set; }
        //階層数
        public int Level { get; set; }
        //識別key
        public string Key { get; set; }
        //名称
        public string Name { get; set; }
        //該当ShapeItemのキーリスト
        public HashSet<string> ShapeItemKeys { get; set; }

        /// <summary>
        /// A new item starts visible and not a hole, with level -1 and an empty ShapeItemKeys set,
        /// so keys can be added without a null check.
        /// </summary>
        public TreeItemState()
        {
            IsHole = false;
            IsVisible = true;
            Level = -1;
            Key = "";
            Name = "";
            ShapeItemKeys = new HashSet<string>();
        }
    }
}
