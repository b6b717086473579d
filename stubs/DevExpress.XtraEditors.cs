// Stand-in for DevExpress.XtraEditors*, which is not to be had here: the types and members the code calls, on System.Windows.Forms.
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
namespace DevExpress.XtraEditors {
  public class XtraForm : Form { public AppearanceObject Appearance { get; } }
  public class XtraMessageBox {
    public static DialogResult Show(string text) { return 0; }
    public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) { return 0; }
    public static DialogResult Show(IWin32Window owner, string text) { return 0; }
    public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) { return 0; }
  }
  public class SimpleButtonImageOptions { public int ImageIndex { get; set; } public DevExpress.Utils.Svg.SvgImage SvgImage { get; set; } public Image Image { get; set; } }
  public class SimpleButton : Button { public AppearanceObject Appearance { get; } public new SimpleButtonImageOptions ImageOptions { get; } }
  public class LabelControl : Label { public AppearanceObject Appearance { get; } }
  public class BaseEdit : Control { public object EditValue { get; set; } public object OldEditValue { get; } }
  public class TextEdit : BaseEdit { }
  public class ButtonEdit : TextEdit { }
  public class CheckEdit : BaseEdit { public bool Checked { get; set; } public event EventHandler CheckedChanged; public new RepositoryItemCheckEdit Properties { get; } }
  public class ComboBoxEdit : ButtonEdit { public int SelectedIndex { get; set; } public event EventHandler SelectedIndexChanged; public new RepositoryItemComboBox Properties { get; } }
  public class ProgressBarControl : BaseEdit { public void PerformStep() { } public new RepositoryItemProgressBar Properties { get; } }
  public class RadioGroup : BaseEdit { public event EventHandler SelectedIndexChanged; public new RepositoryItemRadioGroup Properties { get; } }
  public class SearchControl : ButtonEdit { public Control Client { get; set; } public new RepositoryItemSearchControl Properties { get; } }
  public class SplitGroupPanel : Panel { public int MinSize { get; set; } }
  public class SplitContainerControl : Control, ISupportInitialize { public void BeginInit() { } public void EndInit() { } public SplitGroupPanel Panel1 { get; } public SplitGroupPanel Panel2 { get; } public int SplitterPosition { get; set; } public bool Horizontal { get; set; } public SplitCollapsePanel CollapsePanel { get; set; } public Point AutoScrollPosition { get; set; } }
  public enum SplitCollapsePanel { Panel2 }
}
namespace DevExpress.XtraEditors.Controls {
  public class EditorButtonImageOptions { }
  public class EditorButton {
    public EditorButton() { }
    public EditorButton(ButtonPredefines kind) { }
    public EditorButton(ButtonPredefines kind, string caption, int width, bool enabled, bool visible, bool isLeft, EditorButtonImageOptions imageOptions, KeyShortcut shortcut, AppearanceObject appearance, AppearanceObject appearanceHovered, AppearanceObject appearancePressed, AppearanceObject appearanceDisabled, string toolTip, object tag, SuperToolTip superTip, ToolTipAnchor toolTipAnchor) { }
  }
  public class EditorButtonCollection : System.Collections.CollectionBase { public void AddRange(EditorButton[] buttons) { } }
  public enum ButtonPredefines { }
  public class RadioGroupItem { public RadioGroupItem() { } public RadioGroupItem(object value, string description) { } }
  public class RadioGroupItemCollection : System.Collections.CollectionBase { public int Add(RadioGroupItem item) { return 0; } public void AddRange(RadioGroupItem[] items) { } }
  public class ComboBoxItemCollection : System.Collections.CollectionBase { public int Add(object item) { return 0; } public void AddRange(object[] items) { } public object this[int i] { get { return null; } set { } } }
  public enum TextEditStyles { DisableTextEditor, HideTextEditor }
  public enum BorderStyles { NoBorder, Simple}
  public class Localizer { public static Localizer Active { get; set; } public virtual string GetLocalizedString(StringId id) { return null; } }
  public enum StringId { XtraMessageBoxOkButtonText, XtraMessageBoxCancelButtonText, XtraMessageBoxYesButtonText, XtraMessageBoxNoButtonText, XtraMessageBoxAbortButtonText, XtraMessageBoxRetryButtonText, XtraMessageBoxIgnoreButtonText }
  public class ButtonPressedEventArgs : EventArgs { }
  public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);
  public class QueryCheckStateByValueEventArgs : EventArgs { public object Value { get; } public CheckState CheckState { get; set; } public bool Handled { get; set; } }
  public delegate void QueryCheckStateByValueEventHandler(object sender, QueryCheckStateByValueEventArgs e);
}
namespace DevExpress.XtraEditors.Repository {
  public class RepositoryItem : Component, ISupportInitialize { public void BeginInit() { } public void EndInit() { } public string Name { get; set; } public bool ReadOnly { get; set; } public bool AutoHeight { get; set; } public AppearanceObject Appearance { get; } public string AccessibleName { get; set; } public string AccessibleDescription { get; set; } public BorderStyles BorderStyle { get; set; } }
  public class RepositoryItemTextEdit : RepositoryItem { public DevExpress.XtraEditors.Mask.MaskProperties Mask { get; } public string NullValuePrompt { get; set; } public bool NullValuePromptShowForEmptyValue { get; set; } }
  public class RepositoryItemButtonEdit : RepositoryItemTextEdit { public EditorButtonCollection Buttons { get; } public TextEditStyles TextEditStyle { get; set; } public event ButtonPressedEventHandler ButtonClick; }
  public class RepositoryItemComboBox : RepositoryItemButtonEdit { public ComboBoxItemCollection Items { get; } public int DropDownRows { get; set; } }
  public class RepositoryItemCheckEdit : RepositoryItem { public string Caption { get; set; } public object ValueChecked { get; set; } public object ValueUnchecked { get; set; } public object DisplayValueChecked { get; set; } public object DisplayValueUnchecked { get; set; } public object DisplayValueGrayed { get; set; } public HorzAlignment GlyphAlignment { get; set; } public VertAlignment GlyphVerticalAlignment { get; set; } public event EventHandler CheckedChanged; public event QueryCheckStateByValueEventHandler QueryCheckStateByValue; }
  public class RepositoryItemPictureEdit : RepositoryItem { }
  public class RepositoryItemProgressBar : RepositoryItem { public int Maximum { get; set; } public int Step { get; set; } public bool ShowTitle { get; set; } }
  public class RepositoryItemRadioGroup : RepositoryItem { public RadioGroupItemCollection Items { get; } }
  public class RepositoryItemSearchControl : RepositoryItemButtonEdit { public Control Client { get; set; } }
  public class SearchButton : EditorButton { }
  public class ClearButton : EditorButton { }
  public class RepositoryItemCollection : System.Collections.CollectionBase { public void AddRange(RepositoryItem[] items) { } }
}
namespace DevExpress.XtraEditors.Mask {
  public enum MaskType { }
  public enum AutoCompleteType { }
  public class MaskProperties { public MaskType MaskType { get; set; } public string EditMask { get; set; } public bool UseMaskAsDisplayFormat { get; set; } public AutoCompleteType AutoComplete { get; set; } public bool ShowPlaceHolders { get; set; } public bool BeepOnError { get; set; } public bool IgnoreMaskBlank { get; set; } public char PlaceHolder { get; set; } public bool SaveLiteral { get; set; } }
}
namespace DevExpress.XtraEditors.DXErrorProvider { }
