/*
 * Sets up a desktop tool that converts xls, xlsx and xlsm spreadsheets to JSON. XlsJsonConverter
 * holds the default JSON output settings and the command-line switches that do not apply.
 * SharedState creates one options instance and one converter for the whole process. Main fills
 * those options in order: defaults, then saved settings, then command-line arguments. It then
 * builds ConversionSettingsForm, and in command-line mode it tries the conversion first. The form
 * holds the output controls and opens text or spreadsheet preview windows.
 */
using System;
using System.IO;
using System.Windows.Forms;
namespace XlsConversion {

/// <summary>
/// JSON output settings for xls, xlsx and xlsm input; both the existing-file and existing-table
/// actions default to overwriteType.
/// </summary>
internal class XlsJsonConverter : Options.ConverterOptionsBase
{
  // Constructor
  public XlsJsonConverter()
    : base()
  {
    this.onDupFile = FileActions.ExistingFileAction.overwriteType;
    this.optsDoRecreateAccessTable = FileActions.ExistingFileAction.overwriteType;
    // Extensions are stored without a leading dot, unlike the "*.xls" patterns in the file filter
    // below.
    this.allowedExtensions.Add("xls");
    this.allowedExtensions.Add("xlsx");
    this.allowedExtensions.Add("xlsm");
    this.fileFilterSrc = "XLS files|*.xls;*.xlsx;*.xlsm|";
    this.toExtension = "json";
    this.fileFilterDst = "JSON files|*.json|";
    this.FieldDelimiter = ",";
    // The record delimiter is kept as a name, and "CRLF" is one of the three names offered in the
    // Records dropdown.
    this.RecordDelimiter = "CRLF";
    this.TextInQuotes = true;
    this.AllInQuotes = false;
    this.outputType = 0;
    this.BackslashEscape = "\\";
    this.QuoteEscape = "";
    this.spacing = 4;
  }

  public override string BuildArguments(string inputFilename)
  {
    // Section name and numeric arguments are passed through unchanged to the base converter.
    return this.ComposeArguments(inputFilename, "XLS2JSN", 2, 0, 1, 2);
  }

  /// <summary>
  /// The switches this converter does not take, each with its "=" as on the command line.
  /// </summary>
  public override System.Collections.Generic.List<string> GetSwitches()
  {
    // A new list is built on every call, so a caller can change it without affecting later calls.
    return new System.Collections.Generic.List<string>() {"-incharset=", "-tables=", "-header=", 
                "-body=", "-types=", "-fields=", "-quotes=", "-beforeslash=", "-beforequotes=", 
                "-nulldate=", "-blocksize=", "-driver=", "-recall=", "-recno=", "-delmark=", "-cdata=", 
                "-brackets=", "-backticks=", "-names=", "-addgo=", "-drop=", "-fieldnames=", "-uppercase=", 
                "-memochar=", "-precision=", "-maxfilesize=", "-skipdel=", "-password="};
  }

  public override ListViewItem CreateListItem()
  {
    // The item text is the "-type=" switch followed by the current output type, and the item
    // starts checked.
    return new ListViewItem("-type=" + this.GetOutputType()) {Checked = true};
  }
}
} // ----------  end of namespace XlsConversion  ----------

namespace Shared {
using System;
using System.ComponentModel;
/// <summary>
/// Process-wide converter instances, created once on first use of this class, shared by the
/// settings form, preview and Main.
/// </summary>
internal class SharedState {
  public static XlsConversion.XlsJsonConverter Options;
  public static XlsToJson.XlsToJsonConverter Converter;
/// <summary>
/// The static constructor runs before either field is first read, so Options already exists when
/// Main calls LoadDefaults.
/// </summary>
static SharedState() { Options=new XlsConversion.XlsJsonConverter(); Converter=new XlsToJson.XlsToJsonConverter(); }
} // ----------  end of class SharedState  ----------
} // ----------  end of namespace Shared  ----------

namespace Forms {

public class ConversionSettingsForm : Forms.MainFormBase
{
  // Components
  System.ComponentModel.IContainer components;
  GroupBox groupBox2;
  CheckBox skipZeroes;
  GroupBox groupBox3;
  Label label3;
  ComboBox typeOfFile;
  GroupBox groupBox1;
  Label label1;
  NumericUpDown spacing;
  Label label2;
  ComboBox delimiterRecords;
  Label label5;
  Label label6;
  ComboBox logical;
  ComboBox dateFormat;
  CheckBox allInQuotes;
  Label label4;
  NumericUpDown startRow;

  public ConversionSettingsForm()
    : base()
  {
    // 
    // init component;
    // 
    this.InitializeComponent();
    // Order matters: options must exist before they are loaded, and be loaded before they are
    // shown in the controls and the control state is updated.
    this.InitializeOptions();
    this.ShowTables();
    this.ShowOptions();
    this.UpdateState();
  }

  public override void showTxtPreview(string path)
  {
    var txtPreview = new TextPreview.TextPreviewForm();
    // The encoding index comes from the shared options, not from a control on this form.
    txtPreview.EncodingIndex = Shared.SharedState.Options.OutputEncoding;
    txtPreview.SetFile(path);
    txtPreview.Show();
  }

  /// <summary>
  /// Returns false without opening a window for any extension other than xls, xlsx or xlsm,
  /// compared case-insensitively.
  /// </summary>
  public override bool showXlsPreview(string path)
  {
    // Path.GetExtension keeps the leading dot, so the comparisons include it. A path with no
    // extension gives an empty string and returns false.
    var extension = Path.GetExtension(path).ToLower();
    if( !(extension == ".xls" || extension == ".xlsx" || extension == ".xlsm") )
    {
      return false;
    }
    var xlsPreview = new XlsPreview.XlsPreviewForm();
    xlsPreview.LoadFile(path);
    xlsPreview.Show();
    return true;
  }

  void label4Click(object sender, EventArgs e)
  {
  }

  protected override void Dispose(bool disposing)
  {
    // InitializeComponent never assigns components, so it can be null here and the check is
    // required.
    if( disposing && (this.components != null) )
    {
      this.components.Dispose();
    }
    base.Dispose(disposing);
  }

  /// <summary>
  /// Layout is suspended and both numeric controls stay inside BeginInit/EndInit until every
  /// property is set. No Minimum or Maximum is given for spacing or startRow, so both keep the
  /// NumericUpDown range of 0 to 100.
  /// </summary>
  void InitializeComponent()
  {
    this.groupBox2 = new GroupBox();
    this.skipZeroes = new CheckBox();
    this.allInQuotes = new CheckBox();
    this.groupBox3 = new GroupBox();
    this.label3 = new Label();
    this.typeOfFile = new ComboBox();
    this.groupBox1 = new GroupBox();
    this.label1 = new Label();
    this.spacing = new NumericUpDown();
    this.label2 = new Label();
    this.delimiterRecords = new ComboBox();
    this.label5 = new Label();
    this.label6 = new Label();
    this.logical = new ComboBox();
    this.dateFormat = new ComboBox();
    this.label4 = new Label();
    this.startRow = new NumericUpDown();
    this.optionsPanel.SuspendLayout();
    this.groupBox2.SuspendLayout();
    this.groupBox3.SuspendLayout();
    this.groupBox1.SuspendLayout();
    (( System.ComponentModel.ISupportInitialize )( this.spacing )).BeginInit();
    (( System.ComponentModel.ISupportInitialize )( this.startRow )).BeginInit();
    this.SuspendLayout();
    // 
    // optionsPanel
    // 
    this.optionsPanel.Controls.Add(this.groupBox3);
    this.optionsPanel.Controls.Add(this.groupBox1);
    this.optionsPanel.Controls.Add(this.groupBox2);
    this.optionsPanel.Controls.SetChildIndex(this.groupBox2, 0);
    this.optionsPanel.Controls.SetChildIndex(this.groupBox1, 0);
    this.optionsPanel.Controls.SetChildIndex(this.groupBox3, 0);
    // 
    // groupBox2
    // 
    this.groupBox2.Anchor = (( AnchorStyles )(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
    this.groupBox2.Controls.Add(this.label4);
    this.groupBox2.Controls.Add(this.startRow);
    this.groupBox2.Controls.Add(this.skipZeroes);
    this.groupBox2.Controls.Add(this.allInQuotes);
    this.groupBox2.Location = new System.Drawing.Point(10, 173);
    this.groupBox2.Name = "groupBox2";
    this.groupBox2.Size = new System.Drawing.Size(471, 78);
    this.groupBox2.TabIndex = 7;
    this.groupBox2.TabStop = false;
    // 
    // skipZeroes
    // 
    this.skipZeroes.AutoSize = true;
    this.skipZeroes.Location = new System.Drawing.Point(22, 20);
    this.skipZeroes.Name = "skipZeroes";
    this.skipZeroes.Size = new System.Drawing.Size(152, 17);
    this.skipZeroes.TabIndex = 9;
    this.skipZeroes.Text = "Skip values that equal to 0";
    this.skipZeroes.UseVisualStyleBackColor = true;
    // 
    // allInQuotes
    // 
    this.allInQuotes.AutoSize = true;
    this.allInQuotes.Location = new System.Drawing.Point(266, 19);
    this.allInQuotes.Name = "allInQuotes";
    this.allInQuotes.Size = new System.Drawing.Size(98, 17);
    this.allInQuotes.TabIndex = 8;
    this.allInQuotes.Text = "All in Quotes \"\"";
    this.allInQuotes.UseVisualStyleBackColor = true;
    // 
    // groupBox3
    // 
    this.groupBox3.Anchor = (( AnchorStyles )(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
    this.groupBox3.Controls.Add(this.label3);
    this.groupBox3.Controls.Add(this.typeOfFile);
    this.groupBox3.Location = new System.Drawing.Point(9, 15);
    this.groupBox3.Name = "groupBox3";
    this.groupBox3.Size = new System.Drawing.Size(472, 52);
    this.groupBox3.TabIndex = 8;
    this.groupBox3.TabStop = false;
    // 
    // label3
    // 
    this.label3.Location = new System.Drawing.Point(20, 19);
    this.label3.Name = "label3";
    this.label3.Size = new System.Drawing.Size(100, 20);
    this.label3.TabIndex = 9;
    this.label3.Text = "Type:";
    this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
    // 
    // typeOfFile
    // 
    this.typeOfFile.Anchor = (( AnchorStyles )(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
    this.typeOfFile.DropDownStyle = ComboBoxStyle.DropDownList;
    this.typeOfFile.FormattingEnabled = true;
    this.typeOfFile.Items.AddRange(new object[] {"Compact format", "Compact format but every row on a new line", 
                        "Pretty printed"});
    this.typeOfFile.Location = new System.Drawing.Point(132, 19);
    this.typeOfFile.Name = "typeOfFile";
    this.typeOfFile.Size = new System.Drawing.Size(323, 21);
    this.typeOfFile.TabIndex = 8;
    // 
    // groupBox1
    // 
    this.groupBox1.Anchor = (( AnchorStyles )(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
    this.groupBox1.Controls.Add(this.label1);
    this.groupBox1.Controls.Add(this.spacing);
    this.groupBox1.Controls.Add(this.label2);
    this.groupBox1.Controls.Add(this.delimiterRecords);
    this.groupBox1.Controls.Add(this.label5);
    this.groupBox1.Controls.Add(this.label6);
    this.groupBox1.Controls.Add(this.logical);
    this.groupBox1.Controls.Add(this.dateFormat);
    this.groupBox1.Location = new System.Drawing.Point(9, 73);
    this.groupBox1.Name = "groupBox1";
    this.groupBox1.Size = new System.Drawing.Size(472, 93);
    this.groupBox1.TabIndex = 9;
    this.groupBox1.TabStop = false;
    // 
    // label1
    // 
    this.label1.Location = new System.Drawing.Point(20, 57);
    this.label1.Name = "label1";
    this.label1.Size = new System.Drawing.Size(64, 20);
    this.label1.TabIndex = 23;
    this.label1.Text = "Spacing:";
    this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
    // 
    // spacing
    // 
    this.spacing.Location = new System.Drawing.Point(90, 56);
    this.spacing.Name = "spacing";
    this.spacing.Size = new System.Drawing.Size(120, 20);
    this.spacing.TabIndex = 22;
    // 
    // label2
    // 
    this.label2.Location = new System.Drawing.Point(20, 21);
    this.label2.Name = "label2";
    this.label2.Size = new System.Drawing.Size(64, 20);
    this.label2.TabIndex = 17;
    this.label2.Text = "Records:";
    this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
    // 
    // delimiterRecords
    // 
    this.delimiterRecords.DropDownStyle = ComboBoxStyle.DropDownList;
    this.delimiterRecords.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.5F, 
                    System.Drawing.FontStyle.Regular, 
                    System.Drawing.GraphicsUnit.Point, (( byte )( 204 )));
    this.delimiterRecords.FormattingEnabled = true;
    this.delimiterRecords.Items.AddRange(new object[] {"CRLF", "CR", "LF"});
    this.delimiterRecords.Location = new System.Drawing.Point(90, 20);
    this.delimiterRecords.Name = "delimiterRecords";
    this.delimiterRecords.Size = new System.Drawing.Size(120, 21);
    this.delimiterRecords.TabIndex = 16;
    // 
    // label5
    // 
    this.label5.Anchor = (( AnchorStyles )((AnchorStyles.Top | AnchorStyles.Right)));
    this.label5.Location = new System.Drawing.Point(265, 57);
    this.label5.Name = "label5";
    this.label5.Size = new System.Drawing.Size(64, 20);
    this.label5.TabIndex = 19;
    this.label5.Text = "Logical:";
    this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
    // 
    // label6
    // 
    this.label6.Anchor = (( AnchorStyles )((AnchorStyles.Top | AnchorStyles.Right)));
    this.label6.Location = new System.Drawing.Point(265, 19);
    this.label6.Name = "label6";
    this.label6.Size = new System.Drawing.Size(64, 20);
    this.label6.TabIndex = 21;
    this.label6.Text = "Date:";
    this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
    // 
    // logical
    // 
    this.logical.Anchor = (( AnchorStyles )((AnchorStyles.Top | AnchorStyles.Right)));
    this.logical.DropDownStyle = ComboBoxStyle.DropDownList;
    this.logical.FormattingEnabled = true;
    this.logical.Items.AddRange(new object[] {"As Is", "1/0", "True/False", "Yes/No"});
    this.logical.Location = new System.Drawing.Point(334, 56);
    this.logical.Name = "logical";
    this.logical.Size = new System.Drawing.Size(121, 21);
    this.logical.TabIndex = 18;
    // 
    // dateFormat
    // 
    this.dateFormat.Anchor = (( AnchorStyles )((AnchorStyles.Top | AnchorStyles.Right)));
    this.dateFormat.DropDownStyle = ComboBoxStyle.DropDownList;
    this.dateFormat.FormattingEnabled = true;
    this.dateFormat.Items.AddRange(new object[] {"dd.mm.yyyy", "mm.dd.yyyy", "yyyy.mm.dd", "dd-mm-yyyy", 
                        "mm-dd-yyyy", "yyyy-mm-dd", "dd/mm/yyyy", "mm/dd/yyyy", "yyyy/mm/dd", 
                        "yyyymmdd"});
    this.dateFormat.Location = new System.Drawing.Point(334, 20);
    this.dateFormat.Name = "dateFormat";
    this.dateFormat.Size = new System.Drawing.Size(121, 21);
    this.dateFormat.TabIndex = 20;
    // 
    // label4
    // 
    this.label4.Location = new System.Drawing.Point(19, 47);
    this.label4.Name = "label4";
    this.label4.Size = new System.Drawing.Size(64, 20);
    this.label4.TabIndex = 25;
    this.label4.Text = "Start row:";
    this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
    this.label4.Click += new System.EventHandler(this.label4Click);
    // 
    // startRow
    // 
    this.startRow.Location = new System.Drawing.Point(89, 46);
    this.startRow.Name = "startRow";
    this.startRow.Size = new System.Drawing.Size(120, 20);
    this.startRow.TabIndex = 24;
    // 
    // xls2jsonForm
    // 
    this.AutoScaleMode = AutoScaleMode.None;
    this.ClientSize = new System.Drawing.Size(524, 462);
    this.Name = "xls2jsonForm";
    this.Text = "Form1";
    this.optionsPanel.ResumeLayout(false);
    this.groupBox2.ResumeLayout(false);
    this.groupBox2.PerformLayout();
    this.groupBox3.ResumeLayout(false);
    this.groupBox1.ResumeLayout(false);
    (( System.ComponentModel.ISupportInitialize )( this.spacing )).EndInit();
    (( System.ComponentModel.ISupportInitialize )( this.startRow )).EndInit();
    this.ResumeLayout(false);
  }
}
}

namespace Startup { using Shared; using System;

static class Program
{
  /// <summary>
  /// Windows Forms requires the main thread to run as a single-threaded apartment.
  /// </summary>
  [STAThread]
  static int Main(string[] args)
  {
    // Settings are loaded before arguments are parsed, so command line values take precedence over
    // saved ones.
    SharedState.Options.LoadDefaults();
    SharedState.Options.LoadSettings();
    SharedState.Options.ApplyCommandLine(args);
    System.Windows.Forms.Application.EnableVisualStyles();
    System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
    var form = new Forms.ConversionSettingsForm();
    // In auto-run mode a successful conversion keeps the message loop running without showing the
    // settings form. On failure auto-run and silent mode are cleared and the form is shown
    // normally.
    if( SharedState.Options.CommandLineMode )
    {
      if( form.RunCommandLine() )
      {
        // Run without a form keeps the process alive until Application.Exit is called from
        // elsewhere.
        System.Windows.Forms.Application.Run();
        return 0;
      }
      else
      {
        SharedState.Options.CommandLineMode = false;
        SharedState.Options.AutoRun = false;
      }
    }
    System.Windows.Forms.Application.Run(form);
    return 0;
  }
} // ----------  end of class Program  ----------
} // ----------  end of namespace Startup  ----------

namespace Converters {
/// <summary>
/// Declares no members, so all of its behaviour comes from commonAPI.
/// </summary>
public class xls2jsonAPI : commonAPI
{
}
} // ----------  end of namespace Converters  ----------
