// Stand-in for DevExpress.XtraEditors.Repository, which is not to be had here: the repository items the code calls, on
// System.Windows.Forms. An item holds an editor's settings and events; the editor controls (DevExpress.XtraEditors.cs) show them, and
// CreateEditor gives a fresh editor bound to the item (a TreeList cell editor). The classes are partial so other stand-ins can add to them.
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
namespace DevExpress.XtraEditors.Repository {
  public partial class RepositoryItem : Component, ISupportInitialize {
    bool readOnly;
    public void BeginInit() { } public void EndInit() { }
    public string Name { get; set; }
    public bool ReadOnly { get { return readOnly; } set { readOnly = value; OnChanged(); } }
    public bool AutoHeight { get; set; }
    public AppearanceObject Appearance { get; } = new AppearanceObject();
    public string AccessibleName { get; set; } public string AccessibleDescription { get; set; }
    public BorderStyles BorderStyle { get; set; }
    /// <summary>Raised when a setting that editors show changes.</summary>
    internal event Action Changed;
    protected void OnChanged() { Changed?.Invoke(); }
    /// <summary>A new editor control whose Properties is this item, or null for an item that only displays (a picture).</summary>
    public virtual BaseEdit CreateEditor() { return null; }
  }
  public partial class RepositoryItemTextEdit : RepositoryItem {
    public DevExpress.XtraEditors.Mask.MaskProperties Mask { get; } = new DevExpress.XtraEditors.Mask.MaskProperties();
    public string NullValuePrompt { get; set; }
    public bool NullValuePromptShowForEmptyValue { get; set; }
    public override BaseEdit CreateEditor() { return new TextEdit(this, new TextBox()); }
  }
  public partial class RepositoryItemButtonEdit : RepositoryItemTextEdit {
    TextEditStyles textEditStyle;
    public RepositoryItemButtonEdit() { Buttons.Changed += OnChanged; }
    public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();
    public TextEditStyles TextEditStyle { get { return textEditStyle; } set { textEditStyle = value; OnChanged(); } }
    public event ButtonPressedEventHandler ButtonClick;
    /// <summary>Raises ButtonClick; the sender is the editor whose button was pressed.</summary>
    public void RaiseButtonClick(object editor, ButtonPressedEventArgs e) { ButtonClick?.Invoke(editor, e); }
    public override BaseEdit CreateEditor() { return new ButtonEdit(this, new TextBox()); }
  }
  public partial class RepositoryItemComboBox : RepositoryItemButtonEdit {
    public ComboBoxItemCollection Items { get; } = new ComboBoxItemCollection();
    public int DropDownRows { get; set; }
    public override BaseEdit CreateEditor() { return new ComboBoxEdit(this); }
  }
  public partial class RepositoryItemCheckEdit : RepositoryItem {
    string caption;
    public string Caption { get { return caption; } set { caption = value; OnChanged(); } }
    public object ValueChecked { get; set; } = true;
    public object ValueUnchecked { get; set; } = false;
    public object DisplayValueChecked { get; set; } public object DisplayValueUnchecked { get; set; } public object DisplayValueGrayed { get; set; }
    public HorzAlignment GlyphAlignment { get; set; } public VertAlignment GlyphVerticalAlignment { get; set; }
    public event EventHandler CheckedChanged;
    public event QueryCheckStateByValueEventHandler QueryCheckStateByValue;
    /// <summary>Whether a value shows checked: QueryCheckStateByValue decides when handled, else the value is compared with ValueChecked.</summary>
    public CheckState CheckStateOf(object value) {
      var e = new QueryCheckStateByValueEventArgs(value);
      QueryCheckStateByValue?.Invoke(this, e);
      if (e.Handled) return e.CheckState;
      return Equals(value, ValueChecked) ? CheckState.Checked : CheckState.Unchecked;
    }
    /// <summary>The value an editor holds when (un)checked.</summary>
    public object ValueOf(bool isChecked) { return isChecked ? ValueChecked : ValueUnchecked; }
    /// <summary>Raises CheckedChanged; the sender is the editor that was (un)checked.</summary>
    public void RaiseCheckedChanged(object editor, EventArgs e) { CheckedChanged?.Invoke(editor, e); }
    public override BaseEdit CreateEditor() { return new CheckEdit(this); }
  }
  public partial class RepositoryItemPictureEdit : RepositoryItem { }
  public partial class RepositoryItemProgressBar : RepositoryItem {
    int maximum = 100;
    public int Maximum { get { return maximum; } set { maximum = value; OnChanged(); } }
    public int Step { get; set; } = 10;
    public bool ShowTitle { get; set; }
  }
  public partial class RepositoryItemRadioGroup : RepositoryItem {
    public RepositoryItemRadioGroup() { Items.Changed += OnChanged; }
    public RadioGroupItemCollection Items { get; } = new RadioGroupItemCollection();
  }
  public partial class RepositoryItemSearchControl : RepositoryItemButtonEdit { public Control Client { get; set; } }
  public class SearchButton : EditorButton { public SearchButton() : base(ButtonPredefines.Search) { } }
  public class ClearButton : EditorButton { public ClearButton() : base(ButtonPredefines.Clear) { } }
  public class RepositoryItemCollection : System.Collections.CollectionBase {
    public void AddRange(RepositoryItem[] items) { foreach (RepositoryItem i in items) List.Add(i); }
    public RepositoryItem this[int i] { get { return (RepositoryItem)List[i]; } }
  }
}
