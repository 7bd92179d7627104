/*
 * Runs a Windows Forms front end that gathers input image paths, lets the user browse them, and
 * passes them with the chosen parameters to a native engine in SRDLL.dll. FileArray and
 * listBoxImNames hold the same paths in the same order, and nSelectedFile is the shared cursor
 * into both. Start packs the paths into one padded char array and calls StartTimerThread with a
 * callback. The engine reports back through GuiCallbackHandler, which moves onto the UI thread to
 * step the progress bar. The value 333 marks the end of a run: the handler copies SRbefore.jpg and
 * SRafter.jpg from the image folder into the startup directory and turns on the show and save
 * controls, which read those copies.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using System.Resources;
using System.IO;
using System.Security.Cryptography;

namespace SR_interface
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Index into FileArray and the listbox, or -1 when nothing is selected.
		/// </summary>
		private int nSelectedFile=-1;
		/// <summary>
		/// Path picked in the open dialog; ProcessDirectory looks it up to choose the first image
		/// shown.
		/// </summary>
		private string szRequestedFile;
		/// <summary>
		/// Full paths in listbox order; the whole list is sent to the engine on Start.
		/// </summary>
		public ArrayList FileArray;
		private ArrayList FileTypes;
		/// <summary>
		/// Becomes true once entries exist and is cleared when the list empties; Next and Previous
		/// only wrap and reselect while it is true.
		/// </summary>
		public bool hasBeenInitialized=false;
		public string szCurrentDirectory;
		public string rootDirectory;
		public string fileName;
		public int imNameListLength;
		/// <summary>
		/// Folder of the last picked file; the engine's two result images are read from here when a
		/// run finishes.
		/// </summary>
		public string imageFolder;
		public int sigmaW = 1;
		public int iterationNumber = 1;
		public double sigmaGauss = 1;
		public double Factor = 2;
		public double lambda = 0.5;
		/// <summary>
		/// Set to 0 on a list selection, 1 after ShowSR and 2 after ShowUpref; nothing shown here
		/// reads it.
		/// </summary>
		public int viewMode;
		/// <summary>
		/// 1 from Start until the finished signal, then 0.
		/// </summary>
		public int workingStatus = 0;
		/// <summary>
		/// The radio buttons flip useCG and useSD together, but only useCG is passed to the engine.
		/// </summary>
		private int useCG = 1;  
		private int useSD = 0; 
		private System.Threading.Thread getThread;
		/// <summary>
		/// Set on Start. At the finished signal the imageFolder copies are saved to the
		/// rootDirectory paths, which display and save then read.
		/// </summary>
		private string SRbefore;
		private string SRafter;
		private string SRbeforeRoot;
		private string SRafterRoot;
		
		/// <summary>
		/// Returns 0 when the engine started. The callback delegate is kept in a field so it stays
		/// referenced while native code may still call it.
		/// </summary>
		[DllImport("SRDLL.dll", EntryPoint="StartTimerThread", ExactSpelling=true)]
		private extern static int StartTimerThread(
			GuiCallbackDelegate cb // callback delegate instance 
			,int imageCount // number of images
			, int nameLength // length of each padded image name
			,char[] imageNames
			, double Factor // super-resolution factor
			, int sigmaW // Gaussian window size
			, double sigma // Gaussian sigma
			, double lambda
			, int maxIterN
			, int useCG
		);
				
		[DllImport("SRDLL.dll", EntryPoint="StopTimerThread", ExactSpelling=true)]
		private extern static int StopTimerThread();
	
		/// <summary>
		/// mode tells which phase is reporting and val is a step number or a signal; the return
		/// value goes back to native code.
		/// </summary>
		delegate int GuiCallbackDelegate(int mode, int val);
		GuiCallbackDelegate callback = null;

		private System.Windows.Forms.ToolBar toolBar1;
		private System.Windows.Forms.ToolBarButton toolBarButtonOpenImage;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.ListBox listBoxImNames;
		private System.Windows.Forms.PictureBox pictureBoxImageSelected;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Button buttonDeleteImage;
		private System.Windows.Forms.ToolBarButton toolBarPrevious;
		private System.Windows.Forms.ToolBarButton toolBarButtonNext;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox comboBoxGaussSize;
		private System.Windows.Forms.TextBox textBoxGaussSigma;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ToolBarButton toolBarButtonShowSR;
		private System.Windows.Forms.ToolBarButton toolBarButtonUpref;

		private System.Windows.Forms.TextBox textBoxIterNum;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox comboBoxMagnificationFactor;


		private System.Windows.Forms.Button buttonAddImage;

		#region Variables
		 
		private System.Windows.Forms.TextBox textBoxLambda;
		
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItemFile;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.StatusBarPanel statusBarPanelMessage;
		private System.Windows.Forms.StatusBarPanel statusBarPanelStatus;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		private System.Windows.Forms.MenuItem menuItemSaveSR;
		private System.Windows.Forms.MenuItem menuItemSaveUpref;
		private System.Windows.Forms.Button buttonSaveImage;
		private System.Windows.Forms.Button buttonSaveInitial;
		private System.Windows.Forms.MenuItem menuItemLoadMultiple;
		private System.Windows.Forms.MenuItem menuItemLoadSingle;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton radioButtonUseCG;
		private System.Windows.Forms.RadioButton radioButtonSD;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button startButton;
		private System.Windows.Forms.ProgressBar progressBar;

		#endregion
	
		/// <summary>
		/// Builds the form, records the startup directory and creates both handlers before any run
		/// can begin.
		/// </summary>
		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Captured once, so the output copies and the show and save actions use the directory
			// the program started in.
			rootDirectory      = Directory.GetCurrentDirectory();
			FileArray          = new ArrayList();
			loadMainForm();
			// The two Show buttons stay disabled until the engine reports 333.
			toolBarButtonShowSR.Enabled = false;  // Show Current SR Image 
			toolBarButtonUpref.Enabled = false;  // Show Current Estimate
			// These are overwritten when Start is pressed, apart from sigmaW and Factor, which
			// change only through their combo box events.
			iterationNumber  = 1;
			sigmaGauss       = 1;
			sigmaW           = 1;
			Factor           = 2;
			// Must be set before a run, since GuiCallbackHandler invokes it on every report.
			updateGuiHandler = new EventHandler(this.OnUpdateGui);
			callback         = new GuiCallbackDelegate(GuiCallbackHandler);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
			this.toolBar1 = new System.Windows.Forms.ToolBar();
			this.toolBarButtonOpenImage = new System.Windows.Forms.ToolBarButton();
			this.toolBarPrevious = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonNext = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonShowSR = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonUpref = new System.Windows.Forms.ToolBarButton();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.listBoxImNames = new System.Windows.Forms.ListBox();
			this.pictureBoxImageSelected = new System.Windows.Forms.PictureBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel3 = new System.Windows.Forms.Panel();
			this.startButton = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.radioButtonSD = new System.Windows.Forms.RadioButton();
			this.radioButtonUseCG = new System.Windows.Forms.RadioButton();
			this.label5 = new System.Windows.Forms.Label();
			this.textBoxLambda = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.textBoxIterNum = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.comboBoxMagnificationFactor = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.textBoxGaussSigma = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.comboBoxGaussSize = new System.Windows.Forms.ComboBox();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.panel2 = new System.Windows.Forms.Panel();
			this.buttonSaveInitial = new System.Windows.Forms.Button();
			this.buttonSaveImage = new System.Windows.Forms.Button();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.statusBarPanelMessage = new System.Windows.Forms.StatusBarPanel();
			this.statusBarPanelStatus = new System.Windows.Forms.StatusBarPanel();
			this.buttonAddImage = new System.Windows.Forms.Button();
			this.buttonDeleteImage = new System.Windows.Forms.Button();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItemFile = new System.Windows.Forms.MenuItem();
			this.menuItemLoadMultiple = new System.Windows.Forms.MenuItem();
			this.menuItemLoadSingle = new System.Windows.Forms.MenuItem();
			this.menuItemSaveSR = new System.Windows.Forms.MenuItem();
			this.menuItemSaveUpref = new System.Windows.Forms.MenuItem();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.panel1.SuspendLayout();
			this.panel3.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.panel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelMessage)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelStatus)).BeginInit();
			this.SuspendLayout();
			// 
			// toolBar1
			// 
			this.toolBar1.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.toolBarButtonOpenImage,
            this.toolBarPrevious,
            this.toolBarButtonNext,
            this.toolBarButtonShowSR,
            this.toolBarButtonUpref});
			this.toolBar1.ButtonSize = new System.Drawing.Size(32, 32);
			this.toolBar1.Divider = false;
			this.toolBar1.DropDownArrows = true;
			this.toolBar1.ImageList = this.imageList1;
			this.toolBar1.Location = new System.Drawing.Point(0, 0);
			this.toolBar1.Name = "toolBar1";
			this.toolBar1.ShowToolTips = true;
			this.toolBar1.Size = new System.Drawing.Size(904, 42);
			this.toolBar1.TabIndex = 1;
			this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
			// 
			// toolBarButtonOpenImage
			// 
			this.toolBarButtonOpenImage.ImageIndex = 0;
			this.toolBarButtonOpenImage.ToolTipText = "Load all Images In a Folder";
			// 
			// toolBarPrevious
			// 
			this.toolBarPrevious.ImageIndex = 3;
			this.toolBarPrevious.ToolTipText = "Displays the Previous Image";
			// 
			// toolBarButtonNext
			// 
			this.toolBarButtonNext.ImageIndex = 2;
			this.toolBarButtonNext.ToolTipText = "Displays the Next Image";
			// 
			// toolBarButtonShowSR
			// 
			this.toolBarButtonShowSR.ImageIndex = 4;
			this.toolBarButtonShowSR.ToolTipText = "Displays SR Image";
			// 
			// toolBarButtonUpref
			// 
			this.toolBarButtonUpref.ImageIndex = 5;
			this.toolBarButtonUpref.ToolTipText = "Displays Initial Estimate";
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(32, 32);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.DefaultExt = "jpg";
			this.openFileDialog1.Filter = "All Image Files (JPEG, GIF, BMP, etc.)|*.jpg;*.jpeg;*.gif;*.bmp;*.tif;*.tiff;*." +
				"png|JPEG files (*.jpg;*.jpeg)|*.jpg;*.jpeg|GIF Files (*.gif)|*.gif|BMP Files (*" +
				".bmp)|*.bmp|TIFF Files (*.tif;*.tiff)|*.tif;*.tiff|PNG Files (*.png)|*.png";
			// 
			// listBoxImNames
			// 
			this.listBoxImNames.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.listBoxImNames.Location = new System.Drawing.Point(16, 8);
			this.listBoxImNames.Name = "listBoxImNames";
			this.listBoxImNames.Size = new System.Drawing.Size(680, 160);
			this.listBoxImNames.TabIndex = 2;
			this.listBoxImNames.SelectedIndexChanged += new System.EventHandler(this.listBoxImNames_SelectedIndexChanged);
			// 
			// pictureBoxImageSelected
			// 
			this.pictureBoxImageSelected.Location = new System.Drawing.Point(0, 0);
			this.pictureBoxImageSelected.Name = "pictureBoxImageSelected";
			this.pictureBoxImageSelected.Size = new System.Drawing.Size(592, 312);
			this.pictureBoxImageSelected.TabIndex = 3;
			this.pictureBoxImageSelected.TabStop = false;
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.BackColor = System.Drawing.SystemColors.InactiveCaptionText;
			this.panel1.Controls.Add(this.panel3);
			this.panel1.Controls.Add(this.pictureBoxImageSelected);
			this.panel1.Location = new System.Drawing.Point(0, 39);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(904, 377);
			this.panel1.TabIndex = 4;
			// 
			// panel3
			// 
			this.panel3.BackColor = System.Drawing.SystemColors.Control;
			this.panel3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel3.Controls.Add(this.startButton);
			this.panel3.Controls.Add(this.groupBox1);
			this.panel3.Controls.Add(this.label6);
			this.panel3.Controls.Add(this.textBoxIterNum);
			this.panel3.Controls.Add(this.label4);
			this.panel3.Controls.Add(this.comboBoxMagnificationFactor);
			this.panel3.Controls.Add(this.label3);
			this.panel3.Controls.Add(this.textBoxGaussSigma);
			this.panel3.Controls.Add(this.label2);
			this.panel3.Controls.Add(this.label1);
			this.panel3.Controls.Add(this.comboBoxGaussSize);
			this.panel3.Controls.Add(this.progressBar);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Right;
			this.panel3.Location = new System.Drawing.Point(696, 0);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(208, 377);
			this.panel3.TabIndex = 4;
			// 
			// startButton
			// 
			this.startButton.Location = new System.Drawing.Point(72, 336);
			this.startButton.Name = "startButton";
			this.startButton.TabIndex = 16;
			this.startButton.Text = "Start";
			this.startButton.Click += new System.EventHandler(this.startButton_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.radioButtonSD);
			this.groupBox1.Controls.Add(this.radioButtonUseCG);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Controls.Add(this.textBoxLambda);
			this.groupBox1.Location = new System.Drawing.Point(8, 144);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(192, 96);
			this.groupBox1.TabIndex = 15;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Update Model";
			// 
			// radioButtonSD
			// 
			this.radioButtonSD.Location = new System.Drawing.Point(8, 40);
			this.radioButtonSD.Name = "radioButtonSD";
			this.radioButtonSD.Size = new System.Drawing.Size(120, 24);
			this.radioButtonSD.TabIndex = 1;
			this.radioButtonSD.Text = "Steepest Descent";
			this.radioButtonSD.CheckedChanged += new System.EventHandler(this.radioButtonSD_CheckedChanged);
			// 
			// radioButtonUseCG
			// 
			this.radioButtonUseCG.Checked = true;
			this.radioButtonUseCG.Location = new System.Drawing.Point(8, 16);
			this.radioButtonUseCG.Name = "radioButtonUseCG";
			this.radioButtonUseCG.Size = new System.Drawing.Size(128, 24);
			this.radioButtonUseCG.TabIndex = 0;
			this.radioButtonUseCG.TabStop = true;
			this.radioButtonUseCG.Text = "Conjugate Gradient";
			this.radioButtonUseCG.CheckedChanged += new System.EventHandler(this.radioButtonUseCG_CheckedChanged);
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 72);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(120, 16);
			this.label5.TabIndex = 13;
			this.label5.Text = "Lambda :";
			// 
			// textBoxLambda
			// 
			this.textBoxLambda.Enabled = false;
			this.textBoxLambda.Location = new System.Drawing.Point(136, 72);
			this.textBoxLambda.Name = "textBoxLambda";
			this.textBoxLambda.Size = new System.Drawing.Size(40, 20);
			this.textBoxLambda.TabIndex = 12;
			this.textBoxLambda.Text = ".5";
			this.textBoxLambda.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// label6
			// 
			this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label6.Location = new System.Drawing.Point(16, 8);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(176, 23);
			this.label6.TabIndex = 14;
			this.label6.Text = "MAP Parameters";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// textBoxIterNum
			// 
			this.textBoxIterNum.Location = new System.Drawing.Point(144, 112);
			this.textBoxIterNum.Name = "textBoxIterNum";
			this.textBoxIterNum.Size = new System.Drawing.Size(40, 20);
			this.textBoxIterNum.TabIndex = 10;
			this.textBoxIterNum.Text = "3";
			this.textBoxIterNum.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 112);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(120, 23);
			this.label4.TabIndex = 9;
			this.label4.Text = "Iteration Number: ";
			// 
			// comboBoxMagnificationFactor
			// 
			this.comboBoxMagnificationFactor.Items.AddRange(new object[] {
            "1",
            "2",
            "3",
            "4",
            "5"});
			this.comboBoxMagnificationFactor.Location = new System.Drawing.Point(144, 64);
			this.comboBoxMagnificationFactor.Name = "comboBoxMagnificationFactor";
			this.comboBoxMagnificationFactor.Size = new System.Drawing.Size(48, 21);
			this.comboBoxMagnificationFactor.TabIndex = 8;
			this.comboBoxMagnificationFactor.Text = "2";
			this.comboBoxMagnificationFactor.SelectedIndexChanged += new System.EventHandler(this.comboBoxMagnificationFactor_SelectedIndexChanged);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 64);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(120, 23);
			this.label3.TabIndex = 7;
			this.label3.Text = "Magnification Factor: ";
			// 
			// textBoxGaussSigma
			// 
			this.textBoxGaussSigma.Location = new System.Drawing.Point(144, 88);
			this.textBoxGaussSigma.Name = "textBoxGaussSigma";
			this.textBoxGaussSigma.Size = new System.Drawing.Size(40, 20);
			this.textBoxGaussSigma.TabIndex = 6;
			this.textBoxGaussSigma.Text = "1";
			this.textBoxGaussSigma.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 88);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(120, 23);
			this.label2.TabIndex = 1;
			this.label2.Text = "Gaussian Sigma: ";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 40);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(128, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Gaussian Window Size: ";
			// 
			// comboBoxGaussSize
			// 
			this.comboBoxGaussSize.Items.AddRange(new object[] {
            "3x3",
            "5x5",
            "7x7"});
			this.comboBoxGaussSize.Location = new System.Drawing.Point(144, 40);
			this.comboBoxGaussSize.Name = "comboBoxGaussSize";
			this.comboBoxGaussSize.Size = new System.Drawing.Size(48, 21);
			this.comboBoxGaussSize.TabIndex = 5;
			this.comboBoxGaussSize.Text = "3x3";
			this.comboBoxGaussSize.SelectedIndexChanged += new System.EventHandler(this.comboBoxGaussSize_SelectedIndexChanged);
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(16, 304);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(176, 23);
			this.progressBar.TabIndex = 5;
			// 
			// panel2
			// 
			this.panel2.BackColor = System.Drawing.SystemColors.InactiveCaptionText;
			this.panel2.Controls.Add(this.buttonSaveInitial);
			this.panel2.Controls.Add(this.buttonSaveImage);
			this.panel2.Controls.Add(this.statusBar1);
			this.panel2.Controls.Add(this.buttonAddImage);
			this.panel2.Controls.Add(this.buttonDeleteImage);
			this.panel2.Controls.Add(this.listBoxImNames);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel2.Location = new System.Drawing.Point(0, 430);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(904, 200);
			this.panel2.TabIndex = 5;
			// 
			// buttonSaveInitial
			// 
			this.buttonSaveInitial.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.buttonSaveInitial.BackColor = System.Drawing.SystemColors.Control;
			this.buttonSaveInitial.Enabled = false;
			this.buttonSaveInitial.Location = new System.Drawing.Point(720, 128);
			this.buttonSaveInitial.Name = "buttonSaveInitial";
			this.buttonSaveInitial.Size = new System.Drawing.Size(88, 23);
			this.buttonSaveInitial.TabIndex = 6;
			this.buttonSaveInitial.Text = "Save Initial ";
			this.buttonSaveInitial.Click += new System.EventHandler(this.buttonSaveInitial_Click);
			// 
			// buttonSaveImage
			// 
			this.buttonSaveImage.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.buttonSaveImage.BackColor = System.Drawing.SystemColors.Control;
			this.buttonSaveImage.Enabled = false;
			this.buttonSaveImage.Location = new System.Drawing.Point(720, 96);
			this.buttonSaveImage.Name = "buttonSaveImage";
			this.buttonSaveImage.Size = new System.Drawing.Size(88, 23);
			this.buttonSaveImage.TabIndex = 5;
			this.buttonSaveImage.Text = "Save SR";
			this.buttonSaveImage.Click += new System.EventHandler(this.buttonSaveImage_Click);
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 176);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.statusBarPanelMessage,
            this.statusBarPanelStatus});
			this.statusBar1.ShowPanels = true;
			this.statusBar1.Size = new System.Drawing.Size(904, 24);
			this.statusBar1.TabIndex = 0;
			this.statusBar1.Text = "Ready";
			this.statusBarPanelMessage.Width = 400;
			// 
			// buttonAddImage
			// 
			this.buttonAddImage.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.buttonAddImage.BackColor = System.Drawing.SystemColors.Control;
			this.buttonAddImage.Location = new System.Drawing.Point(720, 60);
			this.buttonAddImage.Name = "buttonAddImage";
			this.buttonAddImage.Size = new System.Drawing.Size(88, 23);
			this.buttonAddImage.TabIndex = 4;
			this.buttonAddImage.Text = "Add Image";
			this.buttonAddImage.Click += new System.EventHandler(this.buttonAddImage_Click);
			// 
			// buttonDeleteImage
			// 
			this.buttonDeleteImage.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.buttonDeleteImage.BackColor = System.Drawing.SystemColors.Control;
			this.buttonDeleteImage.Location = new System.Drawing.Point(720, 28);
			this.buttonDeleteImage.Name = "buttonDeleteImage";
			this.buttonDeleteImage.Size = new System.Drawing.Size(88, 23);
			this.buttonDeleteImage.TabIndex = 3;
			this.buttonDeleteImage.Text = "Delete Image";
			this.buttonDeleteImage.Click += new System.EventHandler(this.buttonDeleteImage_Click);
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemFile});
			// 
			// menuItemFile
			// 
			this.menuItemFile.Index = 0;
			this.menuItemFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemLoadMultiple,
            this.menuItemLoadSingle,
            this.menuItemSaveSR,
            this.menuItemSaveUpref});
			this.menuItemFile.Text = "File";
			// 
			// menuItemLoadMultiple
			// 
			this.menuItemLoadMultiple.Index = 0;
			this.menuItemLoadMultiple.Text = "Load Multiple Images";
			this.menuItemLoadMultiple.Click += new System.EventHandler(this.menuItemLoadMultiple_Click);
			// 
			// menuItemLoadSingle
			// 
			this.menuItemLoadSingle.Index = 1;
			this.menuItemLoadSingle.Text = "Load Single Image";
			this.menuItemLoadSingle.Click += new System.EventHandler(this.menuItemLoadSingle_Click);
			// 
			// menuItemSaveSR
			// 
			this.menuItemSaveSR.Enabled = false;
			this.menuItemSaveSR.Index = 2;
			this.menuItemSaveSR.Text = "Save SR Image";
			this.menuItemSaveSR.Click += new System.EventHandler(this.menuItemSaveSR_Click);
			// 
			// menuItemSaveUpref
			// 
			this.menuItemSaveUpref.Enabled = false;
			this.menuItemSaveUpref.Index = 3;
			this.menuItemSaveUpref.Text = "Save Initial Estimate";
			this.menuItemSaveUpref.Click += new System.EventHandler(this.menuItemSaveUpref_Click);
			// 
			// saveFileDialog1
			// 
			this.saveFileDialog1.DefaultExt = "jpg";
			this.saveFileDialog1.Filter = "JPEG files (*.jpg;*.jpeg)|*.jpg;*.jpeg|GIF Files (*.gif)|*.gif|BMP Files (*.bmp" +
				")|*.bmp|TIFF Files (*.tif;*.tiff)|*.tif;*.tiff|PNG Files (*.png)|*.png";
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(904, 630);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.toolBar1);
			this.Menu = this.mainMenu1;
			this.Name = "Form1";
			this.Text = "Super Resolution GUI 1.0";
			this.Closed += new System.EventHandler(this.Form1_Closed);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.Form1_Paint);
			this.panel1.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelMessage)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelStatus)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Runs the message loop until the form closes.
			Application.Run(new Form1());
		}



		/// <summary>
		/// Cases follow the order of buttons in toolBar1.Buttons, so reordering that array changes
		/// which action each button runs.
		/// </summary>
		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			switch(toolBar1.Buttons.IndexOf(e.Button))
			{
				case 0: DoAction("OpenFile");
					break;
				case 1: DoAction("PreviousImage");
					break;
				case 2: DoAction("NextImage");
					break;
				case 3: DoAction("ShowSR");
					viewMode=1;
					break;
				case 4: DoAction("ShowUpref");
					viewMode=2;
					break;
				case 5: DoAction("ZoomOut");
					break;
			}
		}



		/// <summary>
		/// Dispatches toolbar actions by name; a string with no matching case does nothing.
		/// </summary>
		private void DoAction(string szAction)
		{
			#region OpenFile
			switch (szAction)
			{
				case "OpenFile" : 
					openFile();
					break;
			#endregion

			#region NextImage
				case "NextImage" : 
					//-Selected the next image. No need for a try-catch
					nSelectedFile++;

					if(hasBeenInitialized && nSelectedFile>=FileArray.Count)
						nSelectedFile=0;

					if(hasBeenInitialized)
					{
						// When the index actually changes, this raises
						// listBoxImNames_SelectedIndexChanged, which loads the image before the
						// explicit reload below.
						listBoxImNames.SelectedIndex=nSelectedFile;
						updateImageList();
					}
					break;
			#endregion

			#region PreviousImage
				case "PreviousImage" :
					//-Selected the previous image
					nSelectedFile--;

					// Wraps before the start: from index 0 it becomes -1 and then Count-1.
					if(hasBeenInitialized && nSelectedFile<0)
						nSelectedFile=FileArray.Count-1;
					
					if(hasBeenInitialized)
					{
						listBoxImNames.SelectedIndex=nSelectedFile;
						updateImageList();
					}
					break;
			#endregion

			#region FormSR,ShowSR
				case "FormSR" :
				case "ShowSR" :
					try
					{
						// The engine's result is drawn straight onto the control's surface rather
						// than set as its Image, so the Image property keeps the last input image.
						// The file exists only after a finished run; if it is missing, the
						// exception is shown in a message box.
						System.Drawing.Bitmap myBitmap = new System.Drawing.Bitmap(rootDirectory+"\\SRafter.jpg");
				
						pictureBoxImageSelected.Width  = myBitmap.Width;
						pictureBoxImageSelected.Height = myBitmap.Height;
						// Update flushes any pending paint caused by the resize, so that paint
						// does not overwrite the drawing.
						pictureBoxImageSelected.Update();

						System.Drawing.Graphics g = pictureBoxImageSelected.CreateGraphics();
						g.DrawImage(myBitmap, new Rectangle(0, 0, myBitmap.Width, myBitmap.Height));
						g.Dispose();

						myBitmap.Dispose();
					}
					catch(System.Exception exception)
					{
						MessageBox.Show("ERROR: "+exception.ToString());
					}
					break;
			#endregion

			#region ShowUpref
				case "ShowUpref" :
					try
					{
						// Same drawing path as ShowSR, but uses the initial estimate copied into
						// rootDirectory.
						System.Drawing.Bitmap myBitmap = new System.Drawing.Bitmap(rootDirectory+"\\SRbefore.jpg");
				
						pictureBoxImageSelected.Width  = myBitmap.Width;
						pictureBoxImageSelected.Height = myBitmap.Height;
						pictureBoxImageSelected.Update();

						System.Drawing.Graphics g = pictureBoxImageSelected.CreateGraphics();
						g.DrawImage(myBitmap, new Rectangle(0, 0, myBitmap.Width, myBitmap.Height));
						g.Dispose();

						myBitmap.Dispose();
					}
					catch(System.Exception exception)
					{
						MessageBox.Show("ERROR: "+exception.ToString());
					}
					break;
			}
			#endregion
		}


		/// <summary>
		/// Extension patterns for ProcessDirectory; their order sets the order in which files enter
		/// FileArray.
		/// </summary>
		private void loadMainForm()
		{
			FileTypes = new ArrayList(); 
			FileTypes.Add("*.JPG") ;
			FileTypes.Add("*.JPEG") ;
			FileTypes.Add("*.GIF") ;
			FileTypes.Add("*.BMP") ;
			FileTypes.Add("*.PNG") ;
			FileTypes.Add("*.TIF") ;
			FileTypes.Add("*.TIFF") ;
		}
		
		/// <summary>
		/// Searches imageFolder, the folder of the chosen picture. Each extension pattern is run
		/// on its own and the results are appended after any entries already in FileArray. The
		/// listbox only gets the new entries, so its indices stay lined up with FileArray.
		/// </summary>
		private void ProcessDirectory()
		{
			// openFile clears FileArray before calling this, so the start is 0 there.
			int startIndex = FileArray.Count;
			
			String[] files;
			foreach(string type in FileTypes)
			{
				// Each pattern searches imageFolder alone, so files are grouped by extension in
				// FileArray.
				files = Directory.GetFiles(imageFolder,type);
				if(files.Length > 0)
					FileArray.AddRange(files);
			}
		
			if(FileArray.Count > 0)
			{
				//-Add only the filenames to the ListBox

				for(int n=startIndex;n<FileArray.Count;n++)
					listBoxImNames.Items.Add(FileArray[n].ToString());
				
				if(FileArray.Count>0)
					hasBeenInitialized = true;
				
				//-Upate ListBox to Display the Filenames
				listBoxImNames.Update();

				//-If there is a requested filename, search for its position in the ArrayList
				if(szRequestedFile!="")
					nSelectedFile = FileArray.IndexOf(szRequestedFile);
			}
			else
				nSelectedFile=-1;
		}
		
		/// <summary>
		/// Returns the path at nSelectedFile, which must already be a valid index.
		/// </summary>
		private string GetFilePath()
		{
			if(nSelectedFile > FileArray.Count) 
				nSelectedFile = 0;
			return FileArray[nSelectedFile].ToString();
		}


		/// <summary>
		/// Removes the same index from the listbox and FileArray so they stay aligned, then selects
		/// the previous entry. Deleting index 2 of 4 selects 1; deleting index 0 selects the new
		/// first entry; deleting the only entry leaves the selection at -1.
		/// </summary>
		public void buttonDeleteImage_Click(object sender, System.EventArgs e)
		{
			if(0 < listBoxImNames.Items.Count && FileArray.Count>0 && listBoxImNames.SelectedIndex>=0)
			{
				nSelectedFile = listBoxImNames.SelectedIndex;
				listBoxImNames.Items.RemoveAt(nSelectedFile);
				listBoxImNames.Invalidate();
				FileArray.RemoveAt(nSelectedFile);
				nSelectedFile --;
				if(nSelectedFile == -1 && FileArray.Count>0)
					listBoxImNames.SelectedIndex = 0;
				else
					listBoxImNames.SelectedIndex = nSelectedFile;
			}
			updateImageList();
			writeImageNamesToTxt();

			if(FileArray.Count <= 0) hasBeenInitialized = false;
		}

		/// <summary>
		/// A cleared selection (-1) keeps the old cursor, and the image is reloaded only when that
		/// cursor is valid.
		/// </summary>
		private void listBoxImNames_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (listBoxImNames.SelectedIndex != -1)
			{
				nSelectedFile = listBoxImNames.SelectedIndex ;
				viewMode=0;
			}
			if(nSelectedFile>=0)
				updateImageList();
		}



		/// <summary>
		/// Shows the current file through the Image property. The old bitmap is disposed only after
		/// the new one replaces it, so the control never holds a disposed image.
		/// </summary>
		private void updateImageList()
		{
			if(nSelectedFile>=0)
			{
				Bitmap myBitmap = new Bitmap(FileArray[nSelectedFile].ToString());
				pictureBoxImageSelected.Width = myBitmap.Width;
				pictureBoxImageSelected.Height = myBitmap.Height;
				Image previous = pictureBoxImageSelected.Image;
				pictureBoxImageSelected.Image = myBitmap;
				if(previous != null) previous.Dispose();
				pictureBoxImageSelected.Update();
			}
		}


		/// <summary>
		/// Joins every path into one string with no separator, each padded with '\0' to the length
		/// of the longest. imNameListLength ends up as the total character count, so "a.jpg" and
		/// "bb.jpg" give "a.jpg\0bb.jpg" and a length of 12.
		/// </summary>
		private string returnImNames()
		{
			imNameListLength=0;
			String stringNames="";
			int nameLength=0;

			// First pass finds the longest path; the second pads every path to that length.
			for(int i=0;i<FileArray.Count;i++)
				nameLength=Math.Max(nameLength,FileArray[i].ToString().Length);
			for(int i=0;i<FileArray.Count;i++)
			{
				// Grows by the padded length for each path, so it ends equal to
				// stringNames.Length.
				imNameListLength +=nameLength;
				stringNames += FileArray[i].ToString().PadRight(nameLength,'\0');
			}

			return stringNames;
		}

		private void writeImageNamesToTxt()
		{
			if(FileArray.Count>0)
			{
			}
		}

		private void loadImageNamesFromTxt()
		{
		}

		private void buttonAddImage_Click(object sender, System.EventArgs e)
		{
			addSingleImage();
		}

		private void comboBoxGaussSize_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Index 0 ("3x3") gives 1, index 1 ("5x5") gives 2 and index 2 ("7x7") gives 3.
			sigmaW=comboBoxGaussSize.SelectedIndex+1;
		}

		private void comboBoxMagnificationFactor_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The items run from "1" to "5", so index 1 gives a factor of 2.
			Factor=comboBoxMagnificationFactor.SelectedIndex+1;
		}

		private void Form1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
		
		}

		/// <summary>
		/// Empties both lists before the dialog opens, so cancelling leaves no images loaded.
		/// </summary>
		private void openFile()
		{
			listBoxImNames.Items.Clear();
			FileArray.Clear(); // clear arraylist for fresh restart
			hasBeenInitialized=false;
			listBoxImNames.Invalidate();
			
			if (openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				szRequestedFile = openFileDialog1.FileName; // include the path name
				// Every supported image in the picked file's folder is loaded, not just the picked
				// file.
				imageFolder = Directory.GetParent(szRequestedFile).FullName;

				ProcessDirectory();
				writeImageNamesToTxt();
			
				if(nSelectedFile!=-1)
				{
				}
			
				// Shows the picked file, using the index ProcessDirectory found for it.
				Bitmap myBitmap  = new Bitmap(GetFilePath());
				pictureBoxImageSelected.Width  = myBitmap.Width;
				pictureBoxImageSelected.Height = myBitmap.Height;
				Image previous = pictureBoxImageSelected.Image;
				pictureBoxImageSelected.Image  = myBitmap;
				if(previous != null) previous.Dispose();
				pictureBoxImageSelected.Update();
			}
		}

		/// <summary>
		/// Appends one path without scanning its folder. nSelectedFile follows the new last index,
		/// but the listbox selection and the shown image stay as they were.
		/// </summary>
		private void addSingleImage()
		{
			if (openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				szRequestedFile = openFileDialog1.FileName; // include the path name
				imageFolder = Directory.GetParent(szRequestedFile).FullName;

				if(imageFolder!=null)
				{
					FileArray.Add(szRequestedFile);
					//-Add only the filenames to the ListBox
					listBoxImNames.Items.Add(szRequestedFile);
					//-Upate ListBox to Display the Filenames
					listBoxImNames.Update();
					if(!hasBeenInitialized)
					{
						nSelectedFile=0;
						hasBeenInitialized=true;
					}
					else
						nSelectedFile++;
				}
			}
		}

		private void menuItemLoadMultiple_Click(object sender, System.EventArgs e)
		{
			openFile();
		}

		private void menuItemLoadSingle_Click(object sender, System.EventArgs e)
		{
			addSingleImage();
		}

		/// <summary>
		/// choice 1 saves the super-resolved copy and any other value saves the initial estimate,
		/// both read from rootDirectory. The format follows the 1-based FilterIndex, in the order
		/// of saveFileDialog1's filter.
		/// </summary>
		private void saveResult(int choice)
		{
			string szImageFile;
			if(choice==1)
				szImageFile=rootDirectory+"\\SRafter.jpg";
			else
				szImageFile=rootDirectory+"\\SRbefore.jpg";
			//-Show the Save File Dialog

			try
			{
				if(saveFileDialog1.ShowDialog() == DialogResult.OK)
				{
					System.IO.Stream myStream = saveFileDialog1.OpenFile();
					Image image = Image.FromFile(szImageFile);
				
					switch(saveFileDialog1.FilterIndex)
					{
						case 1: image.Save(myStream,System.Drawing.Imaging.ImageFormat.Jpeg);
							break;
						case 2: image.Save(myStream,System.Drawing.Imaging.ImageFormat.Gif);
							break;
						case 3: image.Save(myStream,System.Drawing.Imaging.ImageFormat.Bmp);
							break;
						case 4: image.Save(myStream,System.Drawing.Imaging.ImageFormat.Tiff);
							break;
						case 5: image.Save(myStream,System.Drawing.Imaging.ImageFormat.Png);
							break;
					}				
					image.Dispose();
					myStream.Close();
				}
			}
			catch(System.Exception exception)
			{
				MessageBox.Show("ERROR: "+exception.ToString());
			}
		}

		private void buttonSaveImage_Click(object sender, System.EventArgs e)
		{
			saveResult(1);
		}

		private void buttonSaveInitial_Click(object sender, System.EventArgs e)
		{
			saveResult(2);
		}

		private void menuItemSaveSR_Click(object sender, System.EventArgs e)
		{
			saveResult(1);
		}

		private void menuItemSaveUpref_Click(object sender, System.EventArgs e)
		{
			saveResult(2);
		}

		/// <summary>
		/// Sends the same parameters, without the callback, to RetrieveTempFilename and stores the
		/// result in workingStatus.
		/// </summary>
		private void loadThevenazDLL()
		{
			string fileNames = returnImNames();
			workingStatus = loadDLL.RetrieveTempFilename(
				FileArray.Count, fileNames.Length/FileArray.Count,
				fileNames.ToCharArray(),
				Factor, sigmaW, sigmaGauss, lambda, iterationNumber, useCG);
		}

		/// <summary>
		/// Compares every image's size with the first. With zero or one image it returns true. Each
		/// image is disposed straight away because Image.FromFile keeps its file open until then.
		/// </summary>
		private bool checkImageSizes()
		{
			if (FileArray.Count>1)
			{
				int h,w,hsize,wsize;
				Image image = Image.FromFile(FileArray[0].ToString());
				hsize = image.Height;
				wsize = image.Width;
				image.Dispose();
				for (int i=1;i<FileArray.Count;i++)
				{
					image = Image.FromFile(FileArray[i].ToString());
					h=image.Height;
					w=image.Width;
					image.Dispose();
					if ( (h!=hsize) || (w!=wsize) ) return false;
				}
			}
			return true;
		}

		private void Form1_Closed(object sender, System.EventArgs e)
		{
		
		}

		/// <summary>
		/// Steepest descent makes lambda editable; Conjugate Gradient disables the box, and the
		/// last parsed lambda is still sent.
		/// </summary>
		private void radioButtonSD_CheckedChanged(object sender, System.EventArgs e)
		{
			textBoxLambda.Enabled = true;
			useCG=0;
			useSD=1;
		}

		private void radioButtonUseCG_CheckedChanged(object sender, System.EventArgs e)
		{
			useCG=1;
			useSD=0;
			textBoxLambda.Enabled = false;
		}

		/// <summary>
		/// Returns as soon as the engine starts; completion arrives later through
		/// GuiCallbackHandler with val 333, which turns the controls back on.
		/// </summary>
		private void startButton_Click(object sender, System.EventArgs e)
		{
			if (FileArray.Count>0 && checkImageSizes())
			{
				try
				{	
					// The result controls stay off until the run finishes, so old outputs cannot
					// be shown or saved during a run.
					startButton.Enabled = false;
					toolBarButtonShowSR.Enabled = false;  // Show Current SR Image 
					toolBarButtonUpref.Enabled = false;  // Show Current Estimate
					buttonSaveImage.Enabled = false;
					buttonSaveInitial.Enabled = false;
					menuItemSaveSR.Enabled = false;
					menuItemSaveUpref.Enabled = false;
					progressBar.Value = 0;

					// A non-numeric entry throws a FormatException here. That is caught below and
					// shown in a message box, and the Start button is turned back on.
					iterationNumber = System.Convert.ToInt32(textBoxIterNum.Text); 
					sigmaGauss      = System.Convert.ToDouble(textBoxGaussSigma.Text); 
					lambda          = System.Convert.ToDouble(textBoxLambda.Text); 
				
					// This also sets imNameListLength as a side effect. FileArray must hold at
					// least one entry, because its count divides the name length below.
					string fileNames = returnImNames();
					workingStatus = 1;
					// The engine's outputs are expected in the input folder; the root paths are
					// where they are copied at the end.
					SRbefore     = imageFolder+"\\SRbefore.jpg";
					SRafter      = imageFolder+"\\SRafter.jpg";
					SRbeforeRoot = rootDirectory+"\\SRbefore.jpg";
					SRafterRoot  = rootDirectory+"\\SRafter.jpg";

					// The names go across as one char array with no separators, so the engine
					// splits it using the count and the single nameLength, that of the longest
					// path, to which returnImNames pads the others with '\0'. A nonzero return
					// means the engine did not start, and the Start button is turned back on.
					int rc = StartTimerThread(
						callback,
						FileArray.Count,fileNames.Length/FileArray.Count,
						fileNames.ToCharArray(),
						Factor,
						sigmaW,
						sigmaGauss,
						lambda,
						iterationNumber,
						useCG);

					if(rc != 0)
					{
						MessageBox.Show(this, "failed to start unmanaged thread!");
						startButton.Enabled = true;
						return;
					}
				}
				catch(System.Exception exception)
				{
					MessageBox.Show("ERROR: "+exception.ToString());
					startButton.Enabled = true;
				}
			}
			else
				if (!checkImageSizes()) statusBarPanelMessage.Text="One of the images have different size than others";
				else statusBarPanelMessage.Text="Please load input images for SR";
		}

		EventHandler updateGuiHandler;
		/// <summary>
		/// Advances the bar one step per engine report.
		/// </summary>
		private void OnUpdateGui(Object sender, EventArgs e)
		{
			progressBar.Step = 1;
			progressBar.PerformStep();
		}
		
		/// <summary>
		/// Entry point the native engine calls to report progress. mode 1 reports registration and
		/// any other mode reports reconstruction, and val is the current step number. The two
		/// values 222 and 333 are signals rather than steps: 222 resets the bar and 333 marks the
		/// finished run. The engine calls from its own thread, so the whole report is handed to the
		/// UI thread through Invoke.
		/// </summary>
		private int GuiCallbackHandler(int mode, int val)
		{
			if(InvokeRequired)
				return (int)Invoke(callback, new object[] {mode, val});
			// A steepest-descent run reporting in mode 2 steps once per image per iteration, so 4
			// images and 3 iterations give a maximum of 12. Other reports give one step per image.
			if ((useCG==0)&& (mode==2)) 
				this.progressBar.Maximum = this.iterationNumber*this.FileArray.Count;
			else this.progressBar.Maximum = this.FileArray.Count;			
			// Already on the UI thread at this point, so the step runs synchronously before the
			// status text changes.
			if(updateGuiHandler != null)
				base.Invoke(updateGuiHandler);

			switch (val) 
			{
				case 222 :
					break;
				case 333 :
					break;
				default :
					if (mode==1) statusBarPanelStatus.Text = "Registering "+System.Convert.ToString(val);
					else statusBarPanelStatus.Text = "Reconstructing "+System.Convert.ToString(val);
					break;
			}
			// Resets the bar for the next phase.
			if (val == 222) this.progressBar.Value=0;
			if (val == 333)
			{
				// Copies both outputs into rootDirectory, where ShowSR, ShowUpref and saveResult
				// read them.
				System.Drawing.Bitmap myBitmap1 = new System.Drawing.Bitmap(SRbefore);
				myBitmap1.Save(SRbeforeRoot);
				myBitmap1.Dispose();
				System.Drawing.Bitmap myBitmap2 = new System.Drawing.Bitmap(SRafter);
				myBitmap2.Save(SRafterRoot);
				myBitmap2.Dispose();

				toolBarButtonShowSR.Enabled = true;  // Show Current SR Image 
				toolBarButtonUpref.Enabled = true;  // Show Current Estimate
				buttonSaveImage.Enabled = true;
				buttonSaveInitial.Enabled = true;
				menuItemSaveSR.Enabled = true;
				menuItemSaveUpref.Enabled = true;
				startButton.Enabled= true;
				statusBarPanelStatus.Text  = "Finished";
				progressBar.Value = 0;
				workingStatus = 0;
			}
			return 0;
		}

		/// <summary>
		/// Holds the import for the second native library used by loadThevenazDLL.
		/// </summary>
		private class loadDLL
		{
			[DllImport("MakeTempFilenameDLL.dll", EntryPoint="RetrieveTempFilename")]
			public static extern int RetrieveTempFilename(int imageCount, int nameLength, char[] imageNames, double Factor, int sigmaW, double sigma, double lambda, int maxIterN, int useCG);

			public loadDLL()
			{
			}
		}
		
	}
}
