#pragma warning disable 1591

namespace IosSoftwareManager.view.customControl {
    
    
    /// <summary>
    /// UC_PreferencePanel
    /// </summary>
    public partial class UC_PreferencePanel : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        #pragma warning restore 1591
        
        
        #line 37 "..\..\..\..\view\customControl\UC_PreferencePanel.xaml"
        internal System.Windows.Controls.Image imageDownArrowTop;
        
        #line default
        #line hidden
        
        
        #line 38 "..\..\..\..\view\customControl\UC_PreferencePanel.xaml"
        internal System.Windows.Controls.Image imageUpArrowTop;
        
        #line default
        #line hidden
        
        
        #line 39 "..\..\..\..\view\customControl\UC_PreferencePanel.xaml"
        internal System.Windows.Controls.StackPanel spTopOptions;
        
        #line default
        #line hidden
        
        
        #line 42 "..\..\..\..\view\customControl\UC_PreferencePanel.xaml"
        internal System.Windows.Controls.CheckBox cb_autoUpdate;
        
        #line default
        #line hidden
        
        
        #line 44 "..\..\..\..\view\customControl\UC_PreferencePanel.xaml"
        internal IosSoftwareManager.view.customControl.MultiSelectComboBox CB_Category;
        
        #line default
        #line hidden
        
        
        #line 48 "..\..\..\..\view\customControl\UC_PreferencePanel.xaml"
        internal IosSoftwareManager.view.customControl.MultiSelectComboBox CB_Model;
        
        #line default
        #line hidden
        
        
        #line 52 "..\..\..\..\view\customControl\UC_PreferencePanel.xaml"
        internal IosSoftwareManager.view.customControl.MultiSelectComboBox CB_Version;
        
        #line default
        #line hidden
        
        
        #line 56 "..\..\..\..\view\customControl\UC_PreferencePanel.xaml"
        internal IosSoftwareManager.view.customControl.MultiSelectComboBox CB_Priority;
        
        #line default
        #line hidden
        
        
        #line 60 "..\..\..\..\view\customControl\UC_PreferencePanel.xaml"
        internal IosSoftwareManager.view.customControl.MultiSelectComboBox CB_Status;
        
        #line default
        #line hidden
        
        
        #line 64 "..\..\..\..\view\customControl\UC_PreferencePanel.xaml"
        internal System.Windows.Controls.Image imageDownArrow;
        
        #line default
        #line hidden
        
        
        #line 65 "..\..\..\..\view\customControl\UC_PreferencePanel.xaml"
        internal System.Windows.Controls.Image imageUpArrow;
        
        #line default
        #line hidden
        
        
        #line 66 "..\..\..\..\view\customControl\UC_PreferencePanel.xaml"
        internal System.Windows.Controls.StackPanel spButtomOptions;
        
        #line default
        #line hidden
        
        
        #line 67 "..\..\..\..\view\customControl\UC_PreferencePanel.xaml"
        internal System.Windows.Controls.CheckBox cb_autoRemove;
        
        #line default
        #line hidden
        
        
        #line 68 "..\..\..\..\view\customControl\UC_PreferencePanel.xaml"
        internal System.Windows.Controls.CheckBox cb_keepOnlyNewest;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "9.0.6.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/IosSoftwareManager;V1.63;component/view/customcontrol/uc_preferencepanel.xaml" +
                    "", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\view\customControl\UC_PreferencePanel.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "9.0.6.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "9.0.6.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.imageDownArrowTop = ((System.Windows.Controls.Image)(target));
            
            #line 37 "..\..\..\..\view\customControl\UC_PreferencePanel.xaml"
            this.imageDownArrowTop.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.imageDownArrowTop_MouseLeftButtonDown);
            
            #line default
            #line hidden
            return;
            case 2:
            this.imageUpArrowTop = ((System.Windows.Controls.Image)(target));
            
            #line 38 "..\..\..\..\view\customControl\UC_PreferencePanel.xaml"
            this.imageUpArrowTop.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.imageUpArrowTop_MouseLeftButtonDown);
            
            #line default
            #line hidden
            return;
            case 3:
            this.spTopOptions = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 4:
            this.cb_autoUpdate = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 5:
            this.CB_Category = ((IosSoftwareManager.view.customControl.MultiSelectComboBox)(target));
            return;
            case 6:
            this.CB_Model = ((IosSoftwareManager.view.customControl.MultiSelectComboBox)(target));
            return;
            case 7:
            this.CB_Version = ((IosSoftwareManager.view.customControl.MultiSelectComboBox)(target));
            return;
            case 8:
            this.CB_Priority = ((IosSoftwareManager.view.customControl.MultiSelectComboBox)(target));
            return;
            case 9:
            this.CB_Status = ((IosSoftwareManager.view.customControl.MultiSelectComboBox)(target));
            return;
            case 10:
            this.imageDownArrow = ((System.Windows.Controls.Image)(target));
            
            #line 64 "..\..\..\..\view\customControl\UC_PreferencePanel.xaml"
            this.imageDownArrow.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.imageDownArrow_MouseLeftButtonDown);
            
            #line default
            #line hidden
            return;
            case 11:
            this.imageUpArrow = ((System.Windows.Controls.Image)(target));
            
            #line 65 "..\..\..\..\view\customControl\UC_PreferencePanel.xaml"
            this.imageUpArrow.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.imageUpArrow_MouseLeftButtonDown);
            
            #line default
            #line hidden
            return;
            case 12:
            this.spButtomOptions = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 13:
            this.cb_autoRemove = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 14:
            this.cb_keepOnlyNewest = ((System.Windows.Controls.CheckBox)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
