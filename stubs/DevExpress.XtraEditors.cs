// Stand-in for DevExpress.XtraEditors (with .Controls and .Mask), which is not to be had here: the types and members the code calls,
// as plain System.Windows.Forms controls. Each editor hosts a WinForms control that shows its value and raises the events the code
// hooks; its settings live in its Properties (a repository item, see DevExpress.XtraEditors.Repository.cs). Looks are accepted and ignored.
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
namespace DevExpress.XtraEditors {
  public class XtraForm : Form {
    public AppearanceObject Appearance { get; } = new AppearanceObject();
    // A form hosted in another control is kept at least one pixel high and wide: under Mono a hosted form squeezed to nothing
    // (a tab page or split panel made too small) overflows the stack when it is shown again at a real size.
    protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified) {
      if (!TopLevel) { width = Math.Max(width, 1); height = Math.Max(height, 1); }
      base.SetBoundsCore(x, y, width, height, specified);
    }
  }

  /// <summary>A message box whose button captions come from Localizer.Active.</summary>
  public class XtraMessageBox {
    /// <summary>For tests: when set, it answers every box (text, caption, buttons) and no window is shown. The program never sets it.</summary>
    public static Func<string, string, MessageBoxButtons, DialogResult> AnswerHook;
    public static DialogResult Show(string text) { return Show(null, text, "", MessageBoxButtons.OK, MessageBoxIcon.None); }
    public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) { return Show(null, text, caption, buttons, icon); }
    public static DialogResult Show(string text, string caption, MessageBoxButtons buttons) { return Show(null, text, caption, buttons, MessageBoxIcon.None); }
    public static DialogResult Show(IWin32Window owner, string text) { return Show(owner, text, "", MessageBoxButtons.OK, MessageBoxIcon.None); }
    public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) {
      if (AnswerHook != null) return AnswerHook(text, caption, buttons);
      DialogResult[] answers;
      switch (buttons) {
        case MessageBoxButtons.OKCancel: answers = new[] { DialogResult.OK, DialogResult.Cancel }; break;
        case MessageBoxButtons.AbortRetryIgnore: answers = new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore }; break;
        case MessageBoxButtons.YesNoCancel: answers = new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel }; break;
        case MessageBoxButtons.YesNo: answers = new[] { DialogResult.Yes, DialogResult.No }; break;
        case MessageBoxButtons.RetryCancel: answers = new[] { DialogResult.Retry, DialogResult.Cancel }; break;
        default: answers = new[] { DialogResult.OK }; break;
      }
      using (var box = new Form { Text = caption ?? "", FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false,
                                  StartPosition = owner == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent }) {
        Icon image = icon == MessageBoxIcon.Error ? SystemIcons.Error : icon == MessageBoxIcon.Warning ? SystemIcons.Warning
                   : icon == MessageBoxIcon.Question ? SystemIcons.Question : icon == MessageBoxIcon.Information ? SystemIcons.Information : null;
        int left = image == null ? 12 : 60;
        Size textSize = TextRenderer.MeasureText(text ?? "", box.Font, new Size(460, 0), TextFormatFlags.WordBreak);
        box.ClientSize = new Size(Math.Max(left + textSize.Width + 24, answers.Length * 86 + 16), Math.Max(textSize.Height, 36) + 74);
        if (image != null) box.Controls.Add(new PictureBox { Image = image.ToBitmap(), Bounds = new Rectangle(14, 14, 36, 36), SizeMode = PictureBoxSizeMode.CenterImage });
        box.Controls.Add(new Label { Text = text, Bounds = new Rectangle(left, 16, textSize.Width + 8, Math.Max(textSize.Height, 36)), UseMnemonic = false });
        for (int i = 0; i < answers.Length; i++) {
          var b = new Button { DialogResult = answers[i], Text = Localizer.Active.GetLocalizedString(CaptionOf(answers[i])) ?? Localizer.Default.GetLocalizedString(CaptionOf(answers[i])), Size = new Size(80, 26) };
          b.Location = new Point(box.ClientSize.Width - (answers.Length - i) * 86 - 2, box.ClientSize.Height - 38);
          box.Controls.Add(b);
          if (i == 0) box.AcceptButton = b;
          if (answers[i] == DialogResult.Cancel || answers.Length == 1) box.CancelButton = b;
        }
        DialogResult answer = box.ShowDialog(owner);
        return Array.IndexOf(answers, answer) >= 0 ? answer : answers[answers.Length - 1];
      }
    }
    static StringId CaptionOf(DialogResult r) {
      switch (r) {
        case DialogResult.Cancel: return StringId.XtraMessageBoxCancelButtonText;
        case DialogResult.Yes: return StringId.XtraMessageBoxYesButtonText;
        case DialogResult.No: return StringId.XtraMessageBoxNoButtonText;
        case DialogResult.Abort: return StringId.XtraMessageBoxAbortButtonText;
        case DialogResult.Retry: return StringId.XtraMessageBoxRetryButtonText;
        case DialogResult.Ignore: return StringId.XtraMessageBoxIgnoreButtonText;
        default: return StringId.XtraMessageBoxOkButtonText;
      }
    }
  }

  public class SimpleButtonImageOptions { public int ImageIndex { get; set; } public DevExpress.Utils.Svg.SvgImage SvgImage { get; set; } public Image Image { get; set; } }
  public class SimpleButton : Button { public AppearanceObject Appearance { get; } = new AppearanceObject(); public SimpleButtonImageOptions ImageOptions { get; } = new SimpleButtonImageOptions(); }
  public class LabelControl : Label { public AppearanceObject Appearance { get; } = new AppearanceObject(); }

  /// <summary>An editor: a value (EditValue), its settings (Properties) and a hosted WinForms control that shows it.</summary>
  public class BaseEdit : Control {
    readonly RepositoryItem properties;
    object editValue;
    bool showing;
    protected BaseEdit(RepositoryItem properties) { this.properties = properties; }
    public RepositoryItem Properties { get { return properties; } }
    /// <summary>The value as last set from code; the user's edits change EditValue only.</summary>
    public object OldEditValue { get; private set; }
    public object EditValue { get { return editValue; } set { OldEditValue = editValue = value; showing = true; try { ShowValue(value); } finally { showing = false; } } }
    /// <summary>The shown value changed (by the user): EditValue follows, unless it is being shown from code.</summary>
    internal void ChangeValue(object value) { if (!showing) editValue = value; }
    protected virtual void ShowValue(object value) { }
    /// <summary>Shows the current Properties; called once the window exists and whenever Properties change.</summary>
    protected virtual void ApplyProperties() { }
    protected void Host(Control inner) { inner.Dock = DockStyle.Fill; Controls.Add(inner); inner.MouseUp += (s, e) => OnMouseUp(e); }
    protected override void OnHandleCreated(EventArgs e) { base.OnHandleCreated(e); properties.Changed += ApplyProperties; ApplyProperties(); }
    protected override void OnHandleDestroyed(EventArgs e) { properties.Changed -= ApplyProperties; base.OnHandleDestroyed(e); }
  }

  public class TextEdit : BaseEdit {
    protected readonly Control Editor;
    public TextEdit() : this(new RepositoryItemTextEdit(), new TextBox()) { }
    internal TextEdit(RepositoryItemTextEdit properties, Control editor) : base(properties) {
      Editor = editor;
      Host(editor);
      editor.TextChanged += (s, e) => { if (editor.Text != (EditValue ?? "").ToString()) ChangeValue(ValueOfEditor()); OnTextChanged(e); };
      editor.KeyPress += (s, e) => e.Handled |= ReadOnlyText;
    }
    public new RepositoryItemTextEdit Properties { get { return (RepositoryItemTextEdit)base.Properties; } }
    public override string Text { get { return Editor.Text; } set { Editor.Text = value; } }
    protected virtual object ValueOfEditor() { return Editor.Text; }
    protected virtual bool ReadOnlyText { get { return Properties.ReadOnly; } }
    protected override void ShowValue(object value) { Editor.Text = value == null ? "" : value.ToString(); }
    /// <summary>
    /// In this stub only ReadOnly reaches the text box; Properties.Mask and NullValuePrompt are not
    /// applied. DevExpress restricts input by the mask and shows the prompt in an empty editor.
    /// </summary>
    protected override void ApplyProperties() { if (Editor is TextBox) ((TextBox)Editor).ReadOnly = ReadOnlyText; }
    protected override Size DefaultSize { get { return new Size(100, 20); } }
  }

  /// <summary>A text box with the Properties' buttons on its right; a click raises Properties.ButtonClick.</summary>
  public class ButtonEdit : TextEdit {
    public ButtonEdit() : this(new RepositoryItemButtonEdit(), new TextBox()) { }
    internal ButtonEdit(RepositoryItemButtonEdit properties, Control editor) : base(properties, editor) { }
    public new RepositoryItemButtonEdit Properties { get { return (RepositoryItemButtonEdit)base.Properties; } }
    protected override bool ReadOnlyText { get { return base.ReadOnlyText || Properties.TextEditStyle != TextEditStyles.Standard; } }
    protected virtual bool ShowsButtons { get { return true; } }
    protected override void ApplyProperties() {
      base.ApplyProperties();
      if (!ShowsButtons) return;
      Editor.Visible = Properties.TextEditStyle != TextEditStyles.HideTextEditor;
      for (int i = Controls.Count - 1; i >= 0; i--) if (Controls[i] != Editor) Controls[i].Dispose();
      foreach (EditorButton button in Properties.Buttons) {
        if (!button.Visible) continue;
        // In this stub every kind other than Clear shows the same "…" text, and each visible
        // button docks on the right. DevExpress draws a glyph for each kind, such as the combo
        // arrow or the search lens.
        var b = new Button { Text = button.Caption ?? (button.Kind == ButtonPredefines.Clear ? "×" : "…"), Width = button.Width > 0 ? button.Width : 22, Dock = DockStyle.Right, Enabled = button.Enabled };
        EditorButton pressed = button;
        b.Click += (s, e) => Properties.RaiseButtonClick(this, new ButtonPressedEventArgs(pressed));
        Controls.Add(b);
      }
      Editor.BringToFront();
    }
  }

  public class ComboBoxEdit : ButtonEdit {
    readonly ComboBox combo;
    bool deselecting;
    public ComboBoxEdit() : this(new RepositoryItemComboBox()) { }
    internal ComboBoxEdit(RepositoryItemComboBox properties) : base(properties, new ComboBox()) {
      combo = (ComboBox)Editor;
      // In this stub Properties.DropDownRows is not passed on to the ComboBox, whereas DevExpress
      // sizes the drop-down list by it.
      properties.Items.MirrorTo(combo.Items);
      combo.SelectedIndexChanged += (s, e) => { if (deselecting) return; ChangeValue(ValueOfEditor()); SelectedIndexChanged?.Invoke(this, e); };
    }
    public new RepositoryItemComboBox Properties { get { return (RepositoryItemComboBox)base.Properties; } }
    public override string Text { get { return base.Text; } set { Show(value); } }
    protected override void ShowValue(object value) { Show(value == null ? "" : value.ToString()); }
    /// <summary>
    /// A text that matches no entry leaves no entry selected (Mono's ComboBox keeps the last one selected under it, so
    /// picking that one again changed nothing); the empty text passed on the way is not raised, the index change is, after the text.
    /// </summary>
    void Show(string text) {
      if (string.IsNullOrEmpty(text) || combo.SelectedIndex < 0 || combo.FindStringExact(text) >= 0) {
        if (string.IsNullOrEmpty(text)) combo.SelectedIndex = -1;
        combo.Text = text;
        return;
      }
      deselecting = true; combo.SelectedIndex = -1; deselecting = false;
      combo.Text = text;
      SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
    }
    protected override void OnTextChanged(EventArgs e) { if (!deselecting) base.OnTextChanged(e); }
    public int SelectedIndex { get { return combo.SelectedIndex; } set { combo.SelectedIndex = value; } }
    public event EventHandler SelectedIndexChanged;
    protected override object ValueOfEditor() { return combo.SelectedIndex >= 0 ? combo.SelectedItem : combo.Text; }
    /// <summary>
    /// Because of this, Properties.Buttons are not shown and HideTextEditor is not applied in this
    /// stub. DevExpress shows a combo box's added buttons beside its drop-down button.
    /// </summary>
    protected override bool ShowsButtons { get { return false; } }
  }

  public class CheckEdit : BaseEdit {
    readonly CheckBox box = new CheckBox();
    public CheckEdit() : this(new RepositoryItemCheckEdit()) { }
    internal CheckEdit(RepositoryItemCheckEdit properties) : base(properties) {
      Host(box);
      ChangeValue(properties.ValueOf(false));
      box.CheckedChanged += (s, e) => { ChangeValue(Properties.ValueOf(box.Checked)); CheckedChanged?.Invoke(this, e); Properties.RaiseCheckedChanged(this, e); };
    }
    public new RepositoryItemCheckEdit Properties { get { return (RepositoryItemCheckEdit)base.Properties; } }
    public bool Checked { get { return box.Checked; } set { box.Checked = value; } }
    public event EventHandler CheckedChanged;
    protected override void ShowValue(object value) { box.Checked = Properties.CheckStateOf(value) == CheckState.Checked; }
    protected override void ApplyProperties() { box.Text = Properties.Caption; box.AutoCheck = !Properties.ReadOnly; }
    protected override Size DefaultSize { get { return new Size(75, 19); } }
  }

  public class ProgressBarControl : BaseEdit {
    readonly ProgressBar bar = new ProgressBar();
    public ProgressBarControl() : base(new RepositoryItemProgressBar()) { Host(bar); }
    public new RepositoryItemProgressBar Properties { get { return (RepositoryItemProgressBar)base.Properties; } }
    int Position { get { return Convert.ToInt32(EditValue ?? 0); } }
    public void PerformStep() { EditValue = Math.Min(Position + Properties.Step, Properties.Maximum); }
    protected override void ShowValue(object value) { ApplyProperties(); }
    /// <summary>
    /// In this stub Properties.ShowTitle is ignored, so no percentage text is drawn, whereas
    /// DevExpress shows the position as text on the bar when it is true.
    /// </summary>
    protected override void ApplyProperties() { bar.Maximum = Math.Max(Properties.Maximum, 0); bar.Value = Math.Max(0, Math.Min(Position, bar.Maximum)); }
    protected override Size DefaultSize { get { return new Size(100, 18); } }
  }

  /// <summary>One radio button per Properties.Items entry; EditValue is the chosen item's Value.</summary>
  public class RadioGroup : BaseEdit {
    int selectedIndex = -1;
    public RadioGroup() : base(new RepositoryItemRadioGroup()) { }
    public new RepositoryItemRadioGroup Properties { get { return (RepositoryItemRadioGroup)base.Properties; } }
    public int SelectedIndex {
      get { return selectedIndex; }
      set {
        if (value == selectedIndex) return;
        selectedIndex = value;
        ChangeValue(value >= 0 && value < Properties.Items.Count ? Properties.Items[value].Value : null);
        ShowSelection();
        SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
      }
    }
    public event EventHandler SelectedIndexChanged;
    protected override void ShowValue(object value) {
      int index = -1;
      for (int i = 0; i < Properties.Items.Count; i++) if (Equals(Properties.Items[i].Value, value)) { index = i; break; }
      if (index == selectedIndex) return;
      selectedIndex = index;
      ShowSelection();
      SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
    }
    void ShowSelection() { for (int i = 0; i < Controls.Count; i++) ((RadioButton)Controls[i]).Checked = i == selectedIndex; }
    protected override void ApplyProperties() {
      while (Controls.Count > 0) Controls[0].Dispose();
      for (int i = 0; i < Properties.Items.Count; i++) {
        int index = i;
        var b = new RadioButton { Text = Properties.Items[i].Description, AutoCheck = false, Checked = i == selectedIndex, Enabled = !Properties.ReadOnly };
        b.Click += (s, e) => SelectedIndex = index;
        b.MouseUp += (s, e) => OnMouseUp(e);
        Controls.Add(b);
      }
      PerformLayout();
    }
    protected override void OnLayout(LayoutEventArgs e) {
      base.OnLayout(e);
      int n = Controls.Count, h = n == 0 ? 0 : ClientSize.Height / n;
      for (int i = 0; i < n; i++) Controls[i].SetBounds(6, i * h, ClientSize.Width - 6, h);
    }
    protected override Size DefaultSize { get { return new Size(100, 96); } }
  }

  /// <summary>
  /// A text box that filters its Client as the user types. The client (the TreeList) does the filtering:
  /// it implements ISearchControlClient.
  /// </summary>
  public class SearchControl : ButtonEdit {
    public SearchControl() : base(new RepositoryItemSearchControl(), new TextBox()) {
      TextChanged += (s, e) => { var client = (Client ?? Properties.Client) as ISearchControlClient; if (client != null) client.ApplyFindFilter(Text); };
    }
    public new RepositoryItemSearchControl Properties { get { return (RepositoryItemSearchControl)base.Properties; } }
    public Control Client { get; set; }
    /// <summary>
    /// In this stub the SearchButton and ClearButton in Properties.Buttons are never shown, and the
    /// client is filtered on every text change. DevExpress shows these buttons and waits out a find
    /// delay before filtering.
    /// </summary>
    protected override bool ShowsButtons { get { return false; } }
  }
  /// <summary>What a SearchControl's Client does with the typed text: shows only what matches it (all when empty).</summary>
  public interface ISearchControlClient { void ApplyFindFilter(string text); }

  /// <summary>
  /// In this stub MinSize is stored only; the SplitContainer's Panel1MinSize and Panel2MinSize
  /// limit the splitter instead. DevExpress keeps each panel at least its MinSize.
  /// </summary>
  public class SplitGroupPanel : Panel { public int MinSize { get; set; } }
  /// <summary>Two panels and a splitter; SplitterPosition is Panel1's size, Horizontal puts the panels side by side.</summary>
  public class SplitContainerControl : SplitContainer, ISupportInitialize {
    int position = -1;
    bool applying;
    public SplitContainerControl() {
      base.Panel1.Controls.Add(Panel1); base.Panel2.Controls.Add(Panel2); FixedPanel = FixedPanel.Panel1;
      SplitterMoved += (s, e) => { if (!applying) position = SplitterDistance; };
    }
    void ISupportInitialize.BeginInit() { } void ISupportInitialize.EndInit() { }
    public new SplitGroupPanel Panel1 { get; } = new SplitGroupPanel { Dock = DockStyle.Fill };
    public new SplitGroupPanel Panel2 { get; } = new SplitGroupPanel { Dock = DockStyle.Fill };
    public bool Horizontal { get { return Orientation == Orientation.Vertical; } set { Orientation = value ? Orientation.Vertical : Orientation.Horizontal; ApplyPosition(); } }
    /// <summary>
    /// In this stub CollapsePanel is stored only and no panel can be collapsed, whereas DevExpress
    /// lets the user collapse the named panel from the splitter.
    /// </summary>
    public SplitCollapsePanel CollapsePanel { get; set; }
    public int SplitterPosition { get { return SplitterDistance; } set { position = value; ApplyPosition(); } }
    void ApplyPosition() {
      int max = (Horizontal ? Width : Height) - SplitterWidth - Panel2MinSize;
      if (position < 0 || max < Panel1MinSize) return;
      applying = true;
      SplitterDistance = Math.Max(Panel1MinSize, Math.Min(position, max));
      applying = false;
    }
    protected override void OnSizeChanged(EventArgs e) { base.OnSizeChanged(e); ApplyPosition(); }
  }
  public enum SplitCollapsePanel { None, Panel1, Panel2 }
}
namespace DevExpress.XtraEditors.Controls {
  public class EditorButtonImageOptions { }
  public class EditorButton {
    public EditorButton() : this(ButtonPredefines.Ellipsis) { }
    public EditorButton(ButtonPredefines kind) { Kind = kind; }
    public EditorButton(ButtonPredefines kind, string caption, int width, bool enabled, bool visible, bool isLeft, EditorButtonImageOptions imageOptions, KeyShortcut shortcut, AppearanceObject appearance, AppearanceObject appearanceHovered, AppearanceObject appearancePressed, AppearanceObject appearanceDisabled, string toolTip, object tag, SuperToolTip superTip, ToolTipAnchor toolTipAnchor) {
      // In this stub isLeft, shortcut, image options, appearances and tool tips are ignored,
      // whereas DevExpress puts an isLeft button to the left of the text.
      Kind = kind; Caption = string.IsNullOrEmpty(caption) ? null : caption; Width = width; Enabled = enabled; Visible = visible; Tag = tag;
    }
    public ButtonPredefines Kind { get; set; }
    public string Caption { get; set; }
    public int Width { get; set; } = -1;
    public bool Enabled { get; set; } = true;
    public bool Visible { get; set; } = true;
    public object Tag { get; set; }
  }
  public class EditorButtonCollection : NotifyingCollection {
    public void AddRange(EditorButton[] buttons) { foreach (EditorButton b in buttons) List.Add(b); }
    public EditorButton this[int i] { get { return (EditorButton)List[i]; } }
  }
  public enum ButtonPredefines { Glyph, Ellipsis, Combo, DropDown, Search, Clear }
  public class RadioGroupItem {
    public RadioGroupItem() { }
    public RadioGroupItem(object value, string description) { Value = value; Description = description; }
    public object Value { get; set; }
    public string Description { get; set; }
  }
  /// <summary>Base of the item lists: tells its owner (Changed) and an optional mirror list (the combo box's items) of every change.</summary>
  public class NotifyingCollection : System.Collections.CollectionBase {
    internal event Action Changed;
    System.Collections.IList mirror;
    internal void MirrorTo(System.Collections.IList list) { mirror = list; list.Clear(); foreach (object o in InnerList) list.Add(o); }
    protected override void OnInsertComplete(int index, object value) { if (mirror != null) mirror.Insert(index, value); Changed?.Invoke(); }
    protected override void OnRemoveComplete(int index, object value) { if (mirror != null) mirror.RemoveAt(index); Changed?.Invoke(); }
    protected override void OnSetComplete(int index, object oldValue, object newValue) { if (mirror != null) mirror[index] = newValue; Changed?.Invoke(); }
    protected override void OnClearComplete() { if (mirror != null) mirror.Clear(); Changed?.Invoke(); }
  }
  public class RadioGroupItemCollection : NotifyingCollection {
    public int Add(RadioGroupItem item) { return List.Add(item); }
    public void AddRange(RadioGroupItem[] items) { foreach (RadioGroupItem i in items) List.Add(i); }
    public RadioGroupItem this[int i] { get { return (RadioGroupItem)List[i]; } }
  }
  public class ComboBoxItemCollection : NotifyingCollection {
    public int Add(object item) { return List.Add(item); }
    public void AddRange(object[] items) { foreach (object i in items) List.Add(i); }
    public object this[int i] { get { return List[i]; } set { List[i] = value; } }
  }
  public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }
  public enum BorderStyles { Default, NoBorder, Simple }
  /// <summary>Texts the stand-ins show; a program sets its own subclass as Active to translate them.</summary>
  public class Localizer {
    internal static readonly Localizer Default = new Localizer();
    static Localizer active = Default;
    public static Localizer Active { get { return active; } set { active = value ?? Default; } }
    public virtual string GetLocalizedString(StringId id) {
      return new[] { "OK", "Cancel", "&Yes", "&No", "&Abort", "&Retry", "&Ignore" }[(int)id];
    }
  }
  public enum StringId { XtraMessageBoxOkButtonText, XtraMessageBoxCancelButtonText, XtraMessageBoxYesButtonText, XtraMessageBoxNoButtonText, XtraMessageBoxAbortButtonText, XtraMessageBoxRetryButtonText, XtraMessageBoxIgnoreButtonText }
  public class ButtonPressedEventArgs : EventArgs { public ButtonPressedEventArgs(EditorButton button) { Button = button; } public EditorButton Button { get; } }
  public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);
  public class QueryCheckStateByValueEventArgs : EventArgs { public QueryCheckStateByValueEventArgs(object value) { Value = value; } public object Value { get; } public CheckState CheckState { get; set; } public bool Handled { get; set; } }
  public delegate void QueryCheckStateByValueEventHandler(object sender, QueryCheckStateByValueEventArgs e);
}
namespace DevExpress.XtraEditors.Mask {
  public enum MaskType { }
  public enum AutoCompleteType { }
  public class MaskProperties { public MaskType MaskType { get; set; } public string EditMask { get; set; } public bool UseMaskAsDisplayFormat { get; set; } public AutoCompleteType AutoComplete { get; set; } public bool ShowPlaceHolders { get; set; } public bool BeepOnError { get; set; } public bool IgnoreMaskBlank { get; set; } public char PlaceHolder { get; set; } public bool SaveLiteral { get; set; } }
}
namespace DevExpress.XtraEditors.DXErrorProvider { }
