using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media.Imaging;
using Stop_Motion_Studio.Util;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using WinRT;

namespace Stop_Motion_Studio.UI
{
    [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.IUIElementOverrides")]
    public sealed partial class CATableCellView : UserControl, IComponentConnector
    {
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2604")]
        private global::Microsoft.UI.Xaml.Controls.Image CatableCellView_ThumbImage;
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2604")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CatableCellView_Title;
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2604")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CatableCellView_Selected;
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2604")]
        private global::Microsoft.UI.Xaml.Controls.Image CatableCellView_Accessory;
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2604")]
        private bool _contentLoaded;

        public CATableCellView()
        {
            this.InitializeComponent();
        }

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2604")]
        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }

            _contentLoaded = true;
            var resourceLocator = new global::System.Uri("ms-appx:///UI/CATableCellView.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Nested);
        }

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2604")]
        [DebuggerNonUserCode]
        public void Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 2:
                    this.CatableCellView_ThumbImage = target.As<global::Microsoft.UI.Xaml.Controls.Image>();
                    break;
                case 3:
                    this.CatableCellView_Title = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                    break;
                case 4:
                    this.CatableCellView_Selected = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                    break;
                case 5:
                    this.CatableCellView_Accessory = target.As<global::Microsoft.UI.Xaml.Controls.Image>();
                    break;
            }
            _contentLoaded = true;
        }

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2604")]
        [DebuggerNonUserCode]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
            return returnValue;
        }
    }
}
