/*
 * Runs a handheld data-entry form for one account, chosen by GlobalVars.iCurrentAccountID. On load
 * it reads the account row and a matching note from the local database into seven tabs. On Save it
 * validates the fields, packs them into an AccountItemClass and writes them back through
 * GlobalVars.dbi. The constructor creates a barcode scanner and a camera when they are present:
 * scans fill the new serial and AMR fields, and the camera is connected only while the camera tab
 * is selected, with the scanner disconnected meanwhile. Hardware keys go through form-level
 * KeyDown/KeyUp handlers that unhook and rehook KeyDown to ignore key repeats, and Save, Back and
 * Skip all close the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using HandHeldProducts.Embedded.Decoding;
using HandHeldProducts.Embedded.Camera;
using System.IO;
using System.Data.SqlServerCe;
using Microsoft.WindowsMobile.Samples.Location;

namespace FenreBex
{
	/// <summary>
	/// Holds all per-visit edit state in its controls plus a few flags; nothing is written to the
	/// database until Save or the read-direction button is used.
	/// </summary>
	public class frmEntry :System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItemBack;
		private System.Windows.Forms.MenuItem menuItemSave;
		private System.Windows.Forms.TabControl tabEntry;
		private System.Windows.Forms.TabPage tabPageAccount;
		private System.Windows.Forms.TabPage tabPageMeter;
		private System.Windows.Forms.TabPage tabPageReading;
		private System.Windows.Forms.TabPage tabPageFinish;
		private System.Windows.Forms.Label lblAccountSrv;
		private System.Windows.Forms.TextBox txtAcctSrv;
		private System.Windows.Forms.TextBox txtAddress1;
		private System.Windows.Forms.Label lblAddress;
		private System.Windows.Forms.Label lablName;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Label lblNewSN;
		private System.Windows.Forms.Label lblOldSN;
		private System.Windows.Forms.TextBox txtOldSN;
		private System.Windows.Forms.TextBox txtNewAMR;
		private System.Windows.Forms.Label lblNewAMR;
		private System.Windows.Forms.Label lblOldAMR;
		private System.Windows.Forms.TextBox txtOldAMR;
		private System.Windows.Forms.TextBox txtNewSN;
		private System.Windows.Forms.Label lblResolution;
		private System.Windows.Forms.ListBox lstResolution;
		private System.Windows.Forms.TextBox txtNewReading;
		private System.Windows.Forms.Label lblNewReading;
		private System.Windows.Forms.Label lblOldReading;
		private System.Windows.Forms.TextBox txtOldReading;
		private System.Windows.Forms.Label lblDeviceType;
		private System.Windows.Forms.ListBox lstDeviceType;
		private System.Windows.Forms.TabPage tabCamera;
		private System.Windows.Forms.TextBox txtSatellites;
		private System.Windows.Forms.Label labSatellites;
		private System.Windows.Forms.Button btnSetLatLong;
		private System.Windows.Forms.TextBox txtLatitude;
		private System.Windows.Forms.Label lblLatitude;
		private System.Windows.Forms.Label lblLongitude;
		private System.Windows.Forms.TextBox txtLongitude;
		private System.Windows.Forms.CheckBox chkMarkComplete;
		private System.Windows.Forms.TextBox txtNewRouteID;
		private System.Windows.Forms.Label lblNewRouteID;
		private System.Windows.Forms.TextBox txtOldRouteID;
		private System.Windows.Forms.Label lblOldRouteID;
		private System.Windows.Forms.PictureBox picImage;
		private System.Windows.Forms.Button btnSnap;
		private System.Windows.Forms.Button btnLight;
		private System.Windows.Forms.TextBox txtPrvReading;
		private System.Windows.Forms.Button buttonCopyRoute;
		private System.Windows.Forms.Button btnCopySN;
		private System.Windows.Forms.Button btnReadDirection;
		/// <summary>
		/// Scanner object, created in the constructor; only usable while bScannerAvailable is true,
		/// and disposed on Save, Back or close.
		/// </summary>
		private DecodeAssembly oDecodeAssembly;
		private System.Windows.Forms.TabPage tabXtraServices;
		private System.Windows.Forms.TextBox txtAddress2;
		private System.Windows.Forms.TextBox txtNote;
		private System.Windows.Forms.Button btnSkip;
		private System.Windows.Forms.TabPage tabXtraItems;
		private System.Windows.Forms.ListView lstXtraItems;
		private System.Windows.Forms.ListView lstXtraServices;
		private System.Windows.Forms.ColumnHeader chDescr;
		private System.Windows.Forms.ColumnHeader chID;
		private System.Windows.Forms.ColumnHeader chServiceDescr;
		private System.Windows.Forms.ColumnHeader chServiceID;
		/// <summary>
		/// Status read from the account row on load; Save compares it with the uploaded-OK status
		/// to decide whether the Mark Complete box may change the status.
		/// </summary>
		private int iPreviousStatus;
		/// <summary>
		/// True while the camera is connected and previewing; set by the tab-change handler and
		/// cleared by CameraDisable callers, and it gates Enter-key snapping and the light toggle.
		/// </summary>
		private bool bCameraEnabled;
		/// <summary>
		/// Set only when the camera object could be constructed; when false the camera tab shows
		/// nothing live.
		/// </summary>
		private bool bCameraAvailable;
		/// <summary>
		/// Set once the scanner is built and configured; cleared again when the scanner is disposed
		/// so later calls skip it.
		/// </summary>
		private bool bScannerAvailable;
		/// <summary>
		/// Public so code holding the form can tell, after it closes, whether Skip was pressed;
		/// Skip sets it and Save and Back clear it.
		/// </summary>
		public  bool bSkipPending;

		/// <summary>
		/// Delegate kept in a field so it stays referenced while the camera may call it; it is
		/// assigned in CameraEnable.
		/// </summary>
		CameraAssembly.StillImageCallback stillImageCallback;
		CameraAssembly camera;

		/// <summary>
		/// Native beep from the Windows CE core library, used to signal that a picture was taken.
		/// </summary>
		[DllImport("CoreDll.dll", EntryPoint = "MessageBeep")]
		public static extern void MessageBeep(int code);

		/// <summary>
		/// Standard form disposal; only the designer container is released here, while the scanner
		/// and camera are released in the close and menu handlers.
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

		/// <summary>
		/// Builds the controls at a 320-pixel layout that the constructor resizes for other
		/// screens. The order in which tabs are added fixes their indices, and
		/// tabControl_SelectedIndexChanged treats index 3 (tabCamera) as the camera tab, so
		/// reordering these Add calls changes which tab starts the camera. KeyPreview is set so the
		/// form's key handlers see hardware keys before the focused control.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItemBack = new System.Windows.Forms.MenuItem();
			this.menuItemSave = new System.Windows.Forms.MenuItem();
			this.tabEntry = new System.Windows.Forms.TabControl();
			this.tabPageAccount = new System.Windows.Forms.TabPage();
			this.btnSkip = new System.Windows.Forms.Button();
			this.txtNote = new System.Windows.Forms.TextBox();
			this.txtAddress2 = new System.Windows.Forms.TextBox();
			this.lblAccountSrv = new System.Windows.Forms.Label();
			this.txtAcctSrv = new System.Windows.Forms.TextBox();
			this.txtAddress1 = new System.Windows.Forms.TextBox();
			this.lblAddress = new System.Windows.Forms.Label();
			this.lablName = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.tabPageMeter = new System.Windows.Forms.TabPage();
			this.btnCopySN = new System.Windows.Forms.Button();
			this.lblDeviceType = new System.Windows.Forms.Label();
			this.lstDeviceType = new System.Windows.Forms.ListBox();
			this.txtNewAMR = new System.Windows.Forms.TextBox();
			this.lblNewAMR = new System.Windows.Forms.Label();
			this.lblOldAMR = new System.Windows.Forms.Label();
			this.txtOldAMR = new System.Windows.Forms.TextBox();
			this.txtNewSN = new System.Windows.Forms.TextBox();
			this.lblNewSN = new System.Windows.Forms.Label();
			this.lblOldSN = new System.Windows.Forms.Label();
			this.txtOldSN = new System.Windows.Forms.TextBox();
			this.tabPageReading = new System.Windows.Forms.TabPage();
			this.btnReadDirection = new System.Windows.Forms.Button();
			this.txtPrvReading = new System.Windows.Forms.TextBox();
			this.lblResolution = new System.Windows.Forms.Label();
			this.lstResolution = new System.Windows.Forms.ListBox();
			this.txtNewReading = new System.Windows.Forms.TextBox();
			this.lblNewReading = new System.Windows.Forms.Label();
			this.lblOldReading = new System.Windows.Forms.Label();
			this.txtOldReading = new System.Windows.Forms.TextBox();
			this.tabCamera = new System.Windows.Forms.TabPage();
			this.btnSnap = new System.Windows.Forms.Button();
			this.btnLight = new System.Windows.Forms.Button();
			this.picImage = new System.Windows.Forms.PictureBox();
			this.tabXtraItems = new System.Windows.Forms.TabPage();
			this.lstXtraItems = new System.Windows.Forms.ListView();
			this.chDescr = new System.Windows.Forms.ColumnHeader();
			this.chID = new System.Windows.Forms.ColumnHeader();
			this.tabXtraServices = new System.Windows.Forms.TabPage();
			this.lstXtraServices = new System.Windows.Forms.ListView();
			this.chServiceDescr = new System.Windows.Forms.ColumnHeader();
			this.chServiceID = new System.Windows.Forms.ColumnHeader();
			this.tabPageFinish = new System.Windows.Forms.TabPage();
			this.buttonCopyRoute = new System.Windows.Forms.Button();
			this.txtSatellites = new System.Windows.Forms.TextBox();
			this.labSatellites = new System.Windows.Forms.Label();
			this.btnSetLatLong = new System.Windows.Forms.Button();
			this.txtLatitude = new System.Windows.Forms.TextBox();
			this.lblLatitude = new System.Windows.Forms.Label();
			this.lblLongitude = new System.Windows.Forms.Label();
			this.txtLongitude = new System.Windows.Forms.TextBox();
			this.chkMarkComplete = new System.Windows.Forms.CheckBox();
			this.txtNewRouteID = new System.Windows.Forms.TextBox();
			this.lblNewRouteID = new System.Windows.Forms.Label();
			this.txtOldRouteID = new System.Windows.Forms.TextBox();
			this.lblOldRouteID = new System.Windows.Forms.Label();
			this.tabEntry.SuspendLayout();
			this.tabPageAccount.SuspendLayout();
			this.tabPageMeter.SuspendLayout();
			this.tabPageReading.SuspendLayout();
			this.tabCamera.SuspendLayout();
			this.tabXtraItems.SuspendLayout();
			this.tabXtraServices.SuspendLayout();
			this.tabPageFinish.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItemBack);
			this.mainMenu1.MenuItems.Add(this.menuItemSave);
			// 
			// menuItemBack
			// 
			this.menuItemBack.Text = "Back";
			this.menuItemBack.Click += new System.EventHandler(this.menuItemBack_Click);
			// 
			// menuItemSave
			// 
			this.menuItemSave.Text = "Save";
			this.menuItemSave.Click += new System.EventHandler(this.menuItemSave_Click);
			// 
			// tabEntry
			// 
			this.tabEntry.Controls.Add(this.tabPageAccount);
			this.tabEntry.Controls.Add(this.tabPageMeter);
			this.tabEntry.Controls.Add(this.tabPageReading);
			this.tabEntry.Controls.Add(this.tabCamera);
			this.tabEntry.Controls.Add(this.tabXtraItems);
			this.tabEntry.Controls.Add(this.tabXtraServices);
			this.tabEntry.Controls.Add(this.tabPageFinish);
			this.tabEntry.Location = new System.Drawing.Point(0, 0);
			this.tabEntry.Name = "tabEntry";
			this.tabEntry.SelectedIndex = 0;
			this.tabEntry.Size = new System.Drawing.Size(320, 190);
			this.tabEntry.TabIndex = 17;
			this.tabEntry.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
			// 
			// tabPageAccount
			// 
			this.tabPageAccount.Controls.Add(this.btnSkip);
			this.tabPageAccount.Controls.Add(this.txtNote);
			this.tabPageAccount.Controls.Add(this.txtAddress2);
			this.tabPageAccount.Controls.Add(this.lblAccountSrv);
			this.tabPageAccount.Controls.Add(this.txtAcctSrv);
			this.tabPageAccount.Controls.Add(this.txtAddress1);
			this.tabPageAccount.Controls.Add(this.lblAddress);
			this.tabPageAccount.Controls.Add(this.lablName);
			this.tabPageAccount.Controls.Add(this.txtName);
			this.tabPageAccount.Location = new System.Drawing.Point(0, 0);
			this.tabPageAccount.Name = "tabPageAccount";
			this.tabPageAccount.Size = new System.Drawing.Size(320, 167);
			this.tabPageAccount.Text = "Acct";
			this.tabPageAccount.Click += new System.EventHandler(this.tabPageAccount_Click);
			// 
			// btnSkip
			// 
			this.btnSkip.Location = new System.Drawing.Point(211, 81);
			this.btnSkip.Name = "btnSkip";
			this.btnSkip.Size = new System.Drawing.Size(72, 21);
			this.btnSkip.TabIndex = 16;
			this.btnSkip.Text = "Skip";
			this.btnSkip.Click += new System.EventHandler(this.btnSkip_Click);
			// 
			// txtNote
			// 
			this.txtNote.Location = new System.Drawing.Point(7, 108);
			this.txtNote.Multiline = true;
			this.txtNote.Name = "txtNote";
			this.txtNote.ReadOnly = true;
			this.txtNote.Size = new System.Drawing.Size(292, 56);
			this.txtNote.TabIndex = 12;
			// 
			// txtAddress2
			// 
			this.txtAddress2.Location = new System.Drawing.Point(69, 58);
			this.txtAddress2.Name = "txtAddress2";
			this.txtAddress2.ReadOnly = true;
			this.txtAddress2.Size = new System.Drawing.Size(230, 21);
			this.txtAddress2.TabIndex = 8;
			// 
			// lblAccountSrv
			// 
			this.lblAccountSrv.Location = new System.Drawing.Point(7, 82);
			this.lblAccountSrv.Name = "lblAccountSrv";
			this.lblAccountSrv.Size = new System.Drawing.Size(60, 20);
			this.lblAccountSrv.Text = "Acct/Srv#";
			// 
			// txtAcctSrv
			// 
			this.txtAcctSrv.Location = new System.Drawing.Point(69, 81);
			this.txtAcctSrv.Name = "txtAcctSrv";
			this.txtAcctSrv.ReadOnly = true;
			this.txtAcctSrv.Size = new System.Drawing.Size(135, 21);
			this.txtAcctSrv.TabIndex = 5;
			// 
			// txtAddress1
			// 
			this.txtAddress1.Location = new System.Drawing.Point(69, 34);
			this.txtAddress1.Name = "txtAddress1";
			this.txtAddress1.ReadOnly = true;
			this.txtAddress1.Size = new System.Drawing.Size(230, 21);
			this.txtAddress1.TabIndex = 4;
			// 
			// lblAddress
			// 
			this.lblAddress.Location = new System.Drawing.Point(7, 35);
			this.lblAddress.Name = "lblAddress";
			this.lblAddress.Size = new System.Drawing.Size(56, 20);
			this.lblAddress.Text = "Address:";
			// 
			// lablName
			// 
			this.lablName.Location = new System.Drawing.Point(7, 8);
			this.lablName.Name = "lablName";
			this.lablName.Size = new System.Drawing.Size(45, 20);
			this.lablName.Text = "Name:";
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point(69, 7);
			this.txtName.Name = "txtName";
			this.txtName.ReadOnly = true;
			this.txtName.Size = new System.Drawing.Size(230, 21);
			this.txtName.TabIndex = 0;
			// 
			// tabPageMeter
			// 
			this.tabPageMeter.Controls.Add(this.btnCopySN);
			this.tabPageMeter.Controls.Add(this.lblDeviceType);
			this.tabPageMeter.Controls.Add(this.lstDeviceType);
			this.tabPageMeter.Controls.Add(this.txtNewAMR);
			this.tabPageMeter.Controls.Add(this.lblNewAMR);
			this.tabPageMeter.Controls.Add(this.lblOldAMR);
			this.tabPageMeter.Controls.Add(this.txtOldAMR);
			this.tabPageMeter.Controls.Add(this.txtNewSN);
			this.tabPageMeter.Controls.Add(this.lblNewSN);
			this.tabPageMeter.Controls.Add(this.lblOldSN);
			this.tabPageMeter.Controls.Add(this.txtOldSN);
			this.tabPageMeter.Location = new System.Drawing.Point(0, 0);
			this.tabPageMeter.Name = "tabPageMeter";
			this.tabPageMeter.Size = new System.Drawing.Size(312, 164);
			this.tabPageMeter.Text = "Mtr";
			// 
			// btnCopySN
			// 
			this.btnCopySN.Location = new System.Drawing.Point(80, 35);
			this.btnCopySN.Name = "btnCopySN";
			this.btnCopySN.Size = new System.Drawing.Size(33, 20);
			this.btnCopySN.TabIndex = 68;
			this.btnCopySN.Text = "Cp";
			this.btnCopySN.Click += new System.EventHandler(this.btnCopySN_Click);
			// 
			// lblDeviceType
			// 
			this.lblDeviceType.Location = new System.Drawing.Point(24, 115);
			this.lblDeviceType.Name = "lblDeviceType";
			this.lblDeviceType.Size = new System.Drawing.Size(84, 20);
			this.lblDeviceType.Text = "Device Type:";
			// 
			// lstDeviceType
			// 
			this.lstDeviceType.Items.Add("E=Eaton");
			this.lstDeviceType.Items.Add("Z=Orion (CE)");
			this.lstDeviceType.Items.Add("N=Orion(ME/SE)");
			this.lstDeviceType.Items.Add("J=Orion Cellular(J)");
			this.lstDeviceType.Items.Add("1=Itron 100W (11)");
			this.lstDeviceType.Items.Add("2=Itron 100G (12)");
			this.lstDeviceType.Items.Add("S=520M Pit");
			this.lstDeviceType.Items.Add("T=510M Inside");
			this.lstDeviceType.Items.Add("H=Hot Rod");
			this.lstDeviceType.Items.Add("R=R900");
			this.lstDeviceType.Items.Add("5=Itron 500G (27,28)");
			this.lstDeviceType.Location = new System.Drawing.Point(114, 115);
			this.lstDeviceType.Name = "lstDeviceType";
			this.lstDeviceType.Size = new System.Drawing.Size(114, 86);
			this.lstDeviceType.TabIndex = 13;
			// 
			// txtNewAMR
			// 
			this.txtNewAMR.Location = new System.Drawing.Point(114, 88);
			this.txtNewAMR.Name = "txtNewAMR";
			this.txtNewAMR.Size = new System.Drawing.Size(183, 21);
			this.txtNewAMR.TabIndex = 8;
			// 
			// lblNewAMR
			// 
			this.lblNewAMR.Location = new System.Drawing.Point(24, 88);
			this.lblNewAMR.Name = "lblNewAMR";
			this.lblNewAMR.Size = new System.Drawing.Size(84, 20);
			this.lblNewAMR.Text = "New AMR#:";
			// 
			// lblOldAMR
			// 
			this.lblOldAMR.Location = new System.Drawing.Point(24, 62);
			this.lblOldAMR.Name = "lblOldAMR";
			this.lblOldAMR.Size = new System.Drawing.Size(84, 20);
			this.lblOldAMR.Text = "Old AMR#:";
			// 
			// txtOldAMR
			// 
			this.txtOldAMR.Location = new System.Drawing.Point(114, 61);
			this.txtOldAMR.Name = "txtOldAMR";
			this.txtOldAMR.Size = new System.Drawing.Size(183, 21);
			this.txtOldAMR.TabIndex = 7;
			// 
			// txtNewSN
			// 
			this.txtNewSN.Location = new System.Drawing.Point(114, 34);
			this.txtNewSN.Name = "txtNewSN";
			this.txtNewSN.Size = new System.Drawing.Size(183, 21);
			this.txtNewSN.TabIndex = 4;
			// 
			// lblNewSN
			// 
			this.lblNewSN.Location = new System.Drawing.Point(24, 35);
			this.lblNewSN.Name = "lblNewSN";
			this.lblNewSN.Size = new System.Drawing.Size(69, 20);
			this.lblNewSN.Text = "New S/N:";
			// 
			// lblOldSN
			// 
			this.lblOldSN.Location = new System.Drawing.Point(24, 8);
			this.lblOldSN.Name = "lblOldSN";
			this.lblOldSN.Size = new System.Drawing.Size(55, 20);
			this.lblOldSN.Text = "Old S/N:";
			// 
			// txtOldSN
			// 
			this.txtOldSN.Location = new System.Drawing.Point(114, 7);
			this.txtOldSN.Name = "txtOldSN";
			this.txtOldSN.Size = new System.Drawing.Size(183, 21);
			this.txtOldSN.TabIndex = 0;
			// 
			// tabPageReading
			// 
			this.tabPageReading.Controls.Add(this.btnReadDirection);
			this.tabPageReading.Controls.Add(this.txtPrvReading);
			this.tabPageReading.Controls.Add(this.lblResolution);
			this.tabPageReading.Controls.Add(this.lstResolution);
			this.tabPageReading.Controls.Add(this.txtNewReading);
			this.tabPageReading.Controls.Add(this.lblNewReading);
			this.tabPageReading.Controls.Add(this.lblOldReading);
			this.tabPageReading.Controls.Add(this.txtOldReading);
			this.tabPageReading.Location = new System.Drawing.Point(0, 0);
			this.tabPageReading.Name = "tabPageReading";
			this.tabPageReading.Size = new System.Drawing.Size(312, 164);
			this.tabPageReading.Text = "Read";
			// 
			// btnReadDirection
			// 
			this.btnReadDirection.Location = new System.Drawing.Point(20, 61);
			this.btnReadDirection.Name = "btnReadDirection";
			this.btnReadDirection.Size = new System.Drawing.Size(53, 20);
			this.btnReadDirection.TabIndex = 61;
			this.btnReadDirection.Click += new System.EventHandler(this.btnReadDirection_Click);
			// 
			// txtPrvReading
			// 
			this.txtPrvReading.Location = new System.Drawing.Point(210, 7);
			this.txtPrvReading.Name = "txtPrvReading";
			this.txtPrvReading.ReadOnly = true;
			this.txtPrvReading.Size = new System.Drawing.Size(94, 21);
			this.txtPrvReading.TabIndex = 18;
			// 
			// lblResolution
			// 
			this.lblResolution.Location = new System.Drawing.Point(20, 105);
			this.lblResolution.Name = "lblResolution";
			this.lblResolution.Size = new System.Drawing.Size(84, 20);
			this.lblResolution.Text = "Resolution:";
			this.lblResolution.Visible = false;
			// 
			// lstResolution
			// 
			this.lstResolution.Location = new System.Drawing.Point(110, 64);
			this.lstResolution.Name = "lstResolution";
			this.lstResolution.Size = new System.Drawing.Size(183, 100);
			this.lstResolution.TabIndex = 15;
			// 
			// txtNewReading
			// 
			this.txtNewReading.Location = new System.Drawing.Point(110, 38);
			this.txtNewReading.Name = "txtNewReading";
			this.txtNewReading.Size = new System.Drawing.Size(183, 21);
			this.txtNewReading.TabIndex = 12;
			this.txtNewReading.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtNewReading_KeyPress);
			// 
			// lblNewReading
			// 
			this.lblNewReading.Location = new System.Drawing.Point(20, 38);
			this.lblNewReading.Name = "lblNewReading";
			this.lblNewReading.Size = new System.Drawing.Size(84, 20);
			this.lblNewReading.Text = "New Reading:";
			// 
			// lblOldReading
			// 
			this.lblOldReading.Location = new System.Drawing.Point(20, 8);
			this.lblOldReading.Name = "lblOldReading";
			this.lblOldReading.Size = new System.Drawing.Size(84, 20);
			this.lblOldReading.Text = "Old Reading:";
			// 
			// txtOldReading
			// 
			this.txtOldReading.Location = new System.Drawing.Point(110, 7);
			this.txtOldReading.Name = "txtOldReading";
			this.txtOldReading.Size = new System.Drawing.Size(94, 21);
			this.txtOldReading.TabIndex = 11;
			this.txtOldReading.TextChanged += new System.EventHandler(this.txtOldReading_TextChanged);
			this.txtOldReading.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtOldReading_KeyPress);
			// 
			// tabCamera
			// 
			this.tabCamera.Controls.Add(this.btnSnap);
			this.tabCamera.Controls.Add(this.btnLight);
			this.tabCamera.Controls.Add(this.picImage);
			this.tabCamera.Location = new System.Drawing.Point(0, 0);
			this.tabCamera.Name = "tabCamera";
			this.tabCamera.Size = new System.Drawing.Size(312, 164);
			this.tabCamera.Text = "Cam";
			this.tabCamera.Click += new System.EventHandler(this.tabCamera_Click);
			// 
			// btnSnap
			// 
			this.btnSnap.Location = new System.Drawing.Point(117, 144);
			this.btnSnap.Name = "btnSnap";
			this.btnSnap.Size = new System.Drawing.Size(96, 20);
			this.btnSnap.TabIndex = 2;
			this.btnSnap.Text = "Snap (Enter)";
			this.btnSnap.Click += new System.EventHandler(this.btnSnap_Click_1);
			// 
			// btnLight
			// 
			this.btnLight.Location = new System.Drawing.Point(7, 144);
			this.btnLight.Name = "btnLight";
			this.btnLight.Size = new System.Drawing.Size(72, 20);
			this.btnLight.TabIndex = 1;
			this.btnLight.Text = "Light (tab)";
			this.btnLight.Click += new System.EventHandler(this.btnLight_Click);
			// 
			// picImage
			// 
			this.picImage.Location = new System.Drawing.Point(17, 3);
			this.picImage.Name = "picImage";
			this.picImage.Size = new System.Drawing.Size(196, 135);
			// 
			// tabXtraItems
			// 
			this.tabXtraItems.Controls.Add(this.lstXtraItems);
			this.tabXtraItems.Location = new System.Drawing.Point(0, 0);
			this.tabXtraItems.Name = "tabXtraItems";
			this.tabXtraItems.Size = new System.Drawing.Size(320, 167);
			this.tabXtraItems.Text = "Itms";
			// 
			// lstXtraItems
			// 
			this.lstXtraItems.CheckBoxes = true;
			this.lstXtraItems.Columns.Add(this.chDescr);
			this.lstXtraItems.Columns.Add(this.chID);

			this.lstXtraItems.Location = new System.Drawing.Point(4, 4);
			this.lstXtraItems.Name = "lstXtraItems";
			this.lstXtraItems.Size = new System.Drawing.Size(309, 160);
			this.lstXtraItems.TabIndex = 0;
			this.lstXtraItems.View = System.Windows.Forms.View.Details;
			// 
			// chDescr
			// 
			this.chDescr.Text = "Descr";
			this.chDescr.Width = 190;
			// 
			// chID
			// 
			this.chID.Text = "ID";
			this.chID.TextAlign = HorizontalAlignment.Right;
			this.chID.Width = 40;
			// 
			// tabXtraServices
			// 
			this.tabXtraServices.Controls.Add(this.lstXtraServices);
			this.tabXtraServices.Location = new System.Drawing.Point(0, 0);
			this.tabXtraServices.Name = "tabXtraServices";
			this.tabXtraServices.Size = new System.Drawing.Size(312, 164);
			this.tabXtraServices.Text = "Srvs";
			this.tabXtraServices.Click += new System.EventHandler(this.tabExtra_Click);
			// 
			// lstXtraServices
			// 
			this.lstXtraServices.CheckBoxes = true;
			this.lstXtraServices.Columns.Add(this.chServiceDescr);
			this.lstXtraServices.Columns.Add(this.chServiceID);
			this.lstXtraServices.Location = new System.Drawing.Point(4, 4);
			this.lstXtraServices.Name = "lstXtraServices";
			this.lstXtraServices.Size = new System.Drawing.Size(309, 160);
			this.lstXtraServices.TabIndex = 1;
			this.lstXtraServices.View = System.Windows.Forms.View.Details;
			// 
			// chServiceDescr
			// 
			this.chServiceDescr.Text = "Descr";
			this.chServiceDescr.Width = 190;
			// 
			// chServiceID
			// 
			this.chServiceID.Text = "ID";
			this.chServiceID.TextAlign = HorizontalAlignment.Right;
			this.chServiceID.Width = 40;
			// tabPageFinish
			// 
			this.tabPageFinish.Controls.Add(this.buttonCopyRoute);
			this.tabPageFinish.Controls.Add(this.txtSatellites);
			this.tabPageFinish.Controls.Add(this.labSatellites);
			this.tabPageFinish.Controls.Add(this.btnSetLatLong);
			this.tabPageFinish.Controls.Add(this.txtLatitude);
			this.tabPageFinish.Controls.Add(this.lblLatitude);
			this.tabPageFinish.Controls.Add(this.lblLongitude);
			this.tabPageFinish.Controls.Add(this.txtLongitude);
			this.tabPageFinish.Controls.Add(this.chkMarkComplete);
			this.tabPageFinish.Controls.Add(this.txtNewRouteID);
			this.tabPageFinish.Controls.Add(this.lblNewRouteID);
			this.tabPageFinish.Controls.Add(this.txtOldRouteID);
			this.tabPageFinish.Controls.Add(this.lblOldRouteID);
			this.tabPageFinish.Location = new System.Drawing.Point(0, 0);
			this.tabPageFinish.Name = "tabPageFinish";
			this.tabPageFinish.Size = new System.Drawing.Size(312, 164);
			this.tabPageFinish.Text = "Finish";
			this.tabPageFinish.Click += new System.EventHandler(this.tabPageFinish_Click);
			// 
			// buttonCopyRoute
			// 
			this.buttonCopyRoute.Location = new System.Drawing.Point(191, 34);
			this.buttonCopyRoute.Name = "buttonCopyRoute";
			this.buttonCopyRoute.Size = new System.Drawing.Size(45, 20);
			this.buttonCopyRoute.TabIndex = 67;
			this.buttonCopyRoute.Text = "Copy";
			this.buttonCopyRoute.Click += new System.EventHandler(this.buttonCopyRoute_Click);
			// 
			// txtSatellites
			// 
			this.txtSatellites.Location = new System.Drawing.Point(125, 114);
			this.txtSatellites.Name = "txtSatellites";
			this.txtSatellites.ReadOnly = true;
			this.txtSatellites.Size = new System.Drawing.Size(41, 21);
			this.txtSatellites.TabIndex = 61;
			// 
			// labSatellites
			// 
			this.labSatellites.Location = new System.Drawing.Point(19, 117);
			this.labSatellites.Name = "labSatellites";
			this.labSatellites.Size = new System.Drawing.Size(84, 20);
			this.labSatellites.Text = "#Satellites:";
			// 
			// btnSetLatLong
			// 
			this.btnSetLatLong.Location = new System.Drawing.Point(172, 114);
			this.btnSetLatLong.Name = "btnSetLatLong";
			this.btnSetLatLong.Size = new System.Drawing.Size(53, 20);
			this.btnSetLatLong.TabIndex = 60;
			this.btnSetLatLong.Text = "GPS";
			this.btnSetLatLong.Click += new System.EventHandler(this.btnSetLatLong_Click);
			// 
			// txtLatitude
			// 
			this.txtLatitude.Location = new System.Drawing.Point(125, 61);
			this.txtLatitude.Name = "txtLatitude";
			this.txtLatitude.Size = new System.Drawing.Size(100, 21);
			this.txtLatitude.TabIndex = 59;
			// 
			// lblLatitude
			// 
			this.lblLatitude.Location = new System.Drawing.Point(19, 62);
			this.lblLatitude.Name = "lblLatitude";
			this.lblLatitude.Size = new System.Drawing.Size(100, 20);
			this.lblLatitude.Text = "Latitude:";
			// 
			// lblLongitude
			// 
			this.lblLongitude.Location = new System.Drawing.Point(19, 88);
			this.lblLongitude.Name = "lblLongitude";
			this.lblLongitude.Size = new System.Drawing.Size(84, 20);
			this.lblLongitude.Text = "Longitude:";
			// 
			// txtLongitude
			// 
			this.txtLongitude.Location = new System.Drawing.Point(125, 88);
			this.txtLongitude.Name = "txtLongitude";
			this.txtLongitude.Size = new System.Drawing.Size(100, 21);
			this.txtLongitude.TabIndex = 58;
			// 
			// chkMarkComplete
			// 
			this.chkMarkComplete.Location = new System.Drawing.Point(19, 141);
			this.chkMarkComplete.Name = "chkMarkComplete";
			this.chkMarkComplete.Size = new System.Drawing.Size(113, 20);
			this.chkMarkComplete.TabIndex = 57;
			this.chkMarkComplete.Text = "Mark Complete";
			// 
			// txtNewRouteID
			// 
			this.txtNewRouteID.Location = new System.Drawing.Point(125, 34);
			this.txtNewRouteID.Name = "txtNewRouteID";
			this.txtNewRouteID.Size = new System.Drawing.Size(60, 21);
			this.txtNewRouteID.TabIndex = 56;
			// 
			// lblNewRouteID
			// 
			this.lblNewRouteID.Location = new System.Drawing.Point(19, 34);
			this.lblNewRouteID.Name = "lblNewRouteID";
			this.lblNewRouteID.Size = new System.Drawing.Size(100, 20);
			this.lblNewRouteID.Text = "New Route ID:";
			// 
			// txtOldRouteID
			// 
			this.txtOldRouteID.Location = new System.Drawing.Point(125, 3);
			this.txtOldRouteID.Name = "txtOldRouteID";
			this.txtOldRouteID.ReadOnly = true;
			this.txtOldRouteID.Size = new System.Drawing.Size(60, 21);
			this.txtOldRouteID.TabIndex = 55;
			// 
			// lblOldRouteID
			// 
			this.lblOldRouteID.Location = new System.Drawing.Point(19, 4);
			this.lblOldRouteID.Name = "lblOldRouteID";
			this.lblOldRouteID.Size = new System.Drawing.Size(84, 20);
			this.lblOldRouteID.Text = "Old Route ID:";
			// 
			// frmEntry
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
				this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
				this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(320, 190);
				this.ControlBox = false;
				this.Controls.Add(this.tabEntry);
				this.KeyPreview = true;
				this.Menu = this.mainMenu1;
				this.Name = "frmEntry";
				this.Text = "Entry";
				this.Load += new System.EventHandler(this.frmEntry_Load);
				this.Closed += new System.EventHandler(this.frmEntry_Closed);
				this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmEntry_KeyUp);
				this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmEntry_KeyDown);
				this.tabEntry.ResumeLayout(false);
				this.tabPageAccount.ResumeLayout(false);
				this.tabPageMeter.ResumeLayout(false);
				this.tabPageReading.ResumeLayout(false);
				this.tabCamera.ResumeLayout(false);
				this.tabXtraItems.ResumeLayout(false);
				this.tabXtraServices.ResumeLayout(false);
				this.tabPageFinish.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		/// <summary>
		/// Creates the controls, then tries the optional hardware, then adapts sizes to the screen
		/// and fills the three lookup lists from the Config table.
		/// </summary>
		public frmEntry()
		{
			InitializeComponent();
			// The flag stays false if any step of scanner setup throws, so the rest of the form
			// runs without a scanner.
			bScannerAvailable=false;
			try
			{
				// The decode handler is attached before the symbology is enabled; only
				// Code128/EAN128 barcodes are turned on here.
				oDecodeAssembly=new DecodeAssembly();
				oDecodeAssembly.DecodeEvent += new DecodeAssembly.DecodeEventHandler(this.oDecodeAssembly_DecodeEvent);

				oDecodeAssembly.EnableSymbology( SymbologyConfigurator.Symbologies.Code128EAN128, true );

				bScannerAvailable=true;
			}
			catch 
			{
			}

			// Camera construction failing is silent; the flag tells the tab handler not to try
			// connecting.
			bCameraAvailable=false;
			try
			{
				camera = new CameraAssembly();
				camera.CameraEvent += new CameraAssembly.CameraEventHandler(this.camera_CameraEvent);
				bCameraAvailable=true;
			}
			catch 
			{
				bCameraAvailable=false;
			}

			// The camera starts disconnected and is only connected when the camera tab is chosen.
			bCameraEnabled=false;
			// The button caption shows the current entry direction for readings, which
			// HandleNumericRtoL uses.
			if (Globals.bRtoLReading)
			{
				btnReadDirection.Text = "R to L";
			}
			else
			{
				btnReadDirection.Text = "L to R";
			}

			#region Built In Form Sizing
			// On a 240-pixel-wide screen the form is narrowed and most text boxes lose 80 pixels,
			// for example txtName goes from 230 to 150 wide.
			if (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width==240)
			{
				this.Size = new System.Drawing.Size(240, 300);
				tabEntry.Size=new System.Drawing.Size (240, 265);
				txtName.Size = new System.Drawing.Size(txtName.Size.Width - 80, txtName.Size.Height);
				txtAddress1.Size = new System.Drawing.Size(txtAddress1.Size.Width - 80, txtAddress1.Size.Height);
				txtAddress2.Size = new System.Drawing.Size(txtAddress2.Size.Width - 80, txtAddress2.Size.Height);
				txtAcctSrv.Size = new System.Drawing.Size(txtAcctSrv.Size.Width - 80, txtAcctSrv.Size.Height);
				txtNote.Size = new System.Drawing.Size(txtNote.Size.Width - 80, 130);
				txtOldSN.Size = new System.Drawing.Size(txtOldSN.Size.Width - 80, txtOldSN.Size.Height);
				txtNewSN.Size = new System.Drawing.Size(txtNewSN.Size.Width - 80, txtNewSN.Size.Height);
				txtOldAMR.Size = new System.Drawing.Size(txtOldAMR.Size.Width - 80, txtOldAMR.Size.Height);
				txtNewAMR.Size = new System.Drawing.Size(txtNewAMR.Size.Width - 80, txtNewAMR.Size.Height);
				//lstDeviceType.Width horizotal size left as is
				txtOldReading.Size = new System.Drawing.Size(txtOldReading.Size.Width - 40, txtOldReading.Size.Height);
				// The previous-reading box moves 40 left and shrinks 40 so it still sits right of
				// the narrowed old-reading box.
				txtPrvReading.Location = new System.Drawing.Point(txtPrvReading.Location.X-40, txtPrvReading.Location.Y);
				txtPrvReading.Size = new System.Drawing.Size(txtPrvReading.Size.Width - 40, txtOldReading.Size.Height);
				txtNewReading.Size = new System.Drawing.Size(txtNewReading.Size.Width - 80, txtNewReading.Size.Height);
				btnSkip.Location=new System.Drawing.Point(btnSkip.Location.X-60, btnSkip.Location.Y);
				lstResolution.Location = new System.Drawing.Point(lstResolution.Location.X-105, lstResolution.Location.Y+20);
				lstResolution.Size = new System.Drawing.Size(lstResolution.Size.Width + 30, lstResolution.Size.Height + 60);
				picImage.Size = new System.Drawing.Size(picImage.Size.Width + 30, picImage.Size.Height + 60);
				//more location Adjustment
				lstXtraItems.Size = new System.Drawing.Size(235, 230);
				lstXtraServices.Size = new System.Drawing.Size(235, 230);
			}
			// On a 480-pixel-wide screen the form is enlarged to 480x600 while the text boxes are
			// made narrower.
			if (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width == 480)
			{
				this.Size = new System.Drawing.Size(480, 600);
				tabEntry.Size = new System.Drawing.Size(480, 520);
				txtName.Size = new System.Drawing.Size(txtName.Size.Width - 130, txtName.Size.Height);
				txtAddress1.Size = new System.Drawing.Size(txtAddress1.Size.Width - 130, txtAddress1.Size.Height);
				txtAddress2.Size = new System.Drawing.Size(txtAddress2.Size.Width - 130, txtAddress2.Size.Height);
				txtAcctSrv.Size = new System.Drawing.Size(txtAcctSrv.Size.Width - 130, txtAcctSrv.Size.Height);
				txtNote.Size = new System.Drawing.Size(txtNote.Size.Width - 130, 260);
				txtOldSN.Size = new System.Drawing.Size(txtOldSN.Size.Width - 160, txtOldSN.Size.Height);
				txtNewSN.Size = new System.Drawing.Size(txtNewSN.Size.Width - 160, txtNewSN.Size.Height);
				txtOldAMR.Size = new System.Drawing.Size(txtOldAMR.Size.Width - 160, txtOldAMR.Size.Height);
				txtNewAMR.Size = new System.Drawing.Size(txtNewAMR.Size.Width - 160, txtNewAMR.Size.Height);
				lstDeviceType.Size = new System.Drawing.Size(lstDeviceType.Size.Width, lstDeviceType.Size.Height + 100);
				// lstResolution is moved twice in this branch; the net change is 200 left and 50
				// down, from (110, 64) to (-90, 114) in layout units before DPI scaling.
				lstResolution.Location = new System.Drawing.Point(lstResolution.Location.X - 210, lstResolution.Location.Y + 40);
				txtOldReading.Size = new System.Drawing.Size(txtOldReading.Size.Width - 80, txtOldReading.Size.Height);
				txtPrvReading.Size = new System.Drawing.Size(txtPrvReading.Size.Width - 80, txtPrvReading.Size.Height);
				txtPrvReading.Location = new System.Drawing.Point(txtPrvReading.Location.X - 80, txtPrvReading.Location.Y);
				txtNewReading.Size = new System.Drawing.Size(txtNewReading.Size.Width - 160, txtNewReading.Size.Height);
				btnSkip.Location = new System.Drawing.Point(btnSkip.Location.X - 120, btnSkip.Location.Y);
				lstResolution.Location = new System.Drawing.Point(lstResolution.Location.X + 10, lstResolution.Location.Y + 10);
				lstResolution.Size = new System.Drawing.Size(lstResolution.Size.Width + 60, lstResolution.Size.Height + 120);
				picImage.Size = new System.Drawing.Size(picImage.Size.Width + 40, picImage.Size.Height + 90);
				//more location Adjustment
				btnLight.Location = new System.Drawing.Point(btnLight.Location.X+20, btnLight.Location.Y+90);
				// Light and Snap buttons drop 90 pixels to stay below the picture box, which grows
				// 90 pixels taller in this branch.
				btnSnap.Location = new System.Drawing.Point(btnSnap.Location.X+20, btnSnap.Location.Y+90);
				lstXtraItems.Size = new System.Drawing.Size(lstXtraItems.Size.Width *2, 460);
				lstXtraServices.Size = new System.Drawing.Size(lstXtraServices.Size.Width *2, 460);
			}
			#endregion

			// Lists are filled here, before the Load event, because frmEntry_Load selects
			// resolution and checks extra items by matching against these entries.
			PopulateMeterModelList();
			PopulateXtraItemsList();
			PopulateXtraServicesList();
			this.iPreviousStatus = 0;
		}

		/// <summary>
		/// Passing -1 asks the system for its simple default beep.
		/// </summary>
		public static void MessageBeep()
		{
			MessageBeep(-1);
		}

		#region HandHeld Scanner Logic

		/// <summary>
		/// Runs when a scan completes. The text before the first comma is taken as the code. If the
		/// new serial box is empty it is filled first; otherwise the code is treated as an AMR
		/// number and its length and leading digits pick a device type entry by its index in
		/// lstDeviceType.
		/// </summary>
		private void oDecodeAssembly_DecodeEvent(object sender, DecodeAssembly.DecodeEventArgs e)
		{	
			
			try
			{
				if (e.ResultCode == DecodeAssembly.ResultCodes.Success)
				{
					string s;
					string s2;
					string s3;
					string sResult = e.Message; //display the scanned data
					int p;
					// Only the part before the first comma is kept; "12345678,XYZ" becomes
					// "12345678".
					p = sResult.IndexOf(",");
					if (p>-1) {sResult = sResult.Substring(0,p);}
					// A scan with an empty serial box only fills the serial, so the first scan is
					// the meter and later scans are the AMR unit.
					if (txtNewSN.Text.Length == 0) { txtNewSN.Text = sResult; }
					else {
						s = "";
						s2 = "";
						s3 = "";
						// Single-character codes skip all classification and only trigger the
						// success sound.
						if (sResult.Length > 1)
						{
							s = sResult.Substring(0, 1);
							s2 = sResult.Substring(0, 2);
							// This length test reads the raw message, before comma trimming; an
							// 8-character code starting with 3 selects index 2, and one starting
							// with 7 or 8 selects index 1, then the whole code becomes the AMR
							// number.
							if (e.Message.Length == 8)
							{
								switch (s)
								{
									case "3":
										lstDeviceType.SelectedIndex = 2;
										break;
									case "7":
										lstDeviceType.SelectedIndex = 1;
										break;
									case "8":
										lstDeviceType.SelectedIndex = 1;
										break;
								}
								txtNewAMR.Text = sResult;
							}
							// A 9-character code starting with 1211 through 1216 selects index 3
							// but sets no AMR text here, leaving it to the fallback below.
							if (sResult.Length == 9)
							{
								s3 = sResult.Substring(0, 4);
								switch (s3)
								{
									case "1211":
									case "1212":
									case "1213":
									case "1214":
									case "1215":
									case "1216":
										lstDeviceType.SelectedIndex = 3;
										break;
								}
							}
							// For 10 characters the first two digits pick the entry; "1112345678"
							// selects index 4 and stores "12345678", while a code starting with 01
							// selects index 10 and is stored whole.
							if (sResult.Length == 10)
							{
								switch (s2)
								{
									case "11":
										lstDeviceType.SelectedIndex = 4;
										txtNewAMR.Text = sResult.Substring(2);
										break;
									case "12":
										lstDeviceType.SelectedIndex = 5;
										txtNewAMR.Text = sResult.Substring(2);
										break;
									case "01":
										lstDeviceType.SelectedIndex = 10;
										txtNewAMR.Text = sResult;
										break;
								}
							}
							else if (sResult.Length == 12)
							{
								// For 12 characters, prefixes 27 and 28 select index 10, and the
								// first two characters are dropped from the AMR value whatever the
								// prefix.
								switch (s2)
								{
									case "28":
										lstDeviceType.SelectedIndex = 10;
										break;
									case "27":
										lstDeviceType.SelectedIndex = 10;
										break;
								}
								txtNewAMR.Text = sResult.Substring(2);
							}
							else if (sResult.Length == 26)
							{
								// A 26-character code selects index 0 and takes the ten characters
								// at positions 16 to 25 as the AMR number.
								lstDeviceType.SelectedIndex = 0;
								txtNewAMR.Text = sResult.Substring(16, 10);
							}
							// The fallback only writes when the AMR box is still empty, so an AMR
							// value already shown from the database is kept for lengths that set
							// nothing above.
							if (txtNewAMR.Text.Length == 0) { txtNewAMR.Text = sResult; }
						}
					}
					// The success sound plays for every successful decode, including those that
					// changed no field.
					oDecodeAssembly.Sound.Play(HandHeldProducts.Embedded.Hardware.Sound.SoundTypes.Successful);
				}
				else
				{
					// Timeouts and other decode errors show a message; a cancel, raised when the
					// scan key is released, returns quietly.
					if (e.DecodeException != null)
					{
						switch (e.DecodeException.ResultCode)
						{
							case DecodeAssembly.ResultCodes.WarningTimeoutExceeded:
								MessageBox.Show("Scan Timeout Exceeded");
								break;
							// The scanning operation was aborted by the application.
							case DecodeAssembly.ResultCodes.WarningCancelled:
								return;
							default:
								MessageBox.Show(e.DecodeException.Message);
								break;
						}
					}
					else
					{
						MessageBox.Show(e.Exception.Message);
					}
					// Removing and re-adding restores exactly one KeyDown subscription, since the
					// scan key's KeyDown unhooked it before scanning.
					this.KeyDown -= new KeyEventHandler(this.frmEntry_KeyDown);
					this.KeyDown += new KeyEventHandler(this.frmEntry_KeyDown);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}			
		}

		/// <summary>
		/// Form-level key handler (KeyPreview is on). Each handled key unhooks this handler so
		/// auto-repeat does not retrigger the action; frmEntry_KeyUp or a failed decode hooks it
		/// back.
		/// </summary>
		private void frmEntry_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			try
			{
				// The scan key starts a barcode scan that ends either in
				// oDecodeAssembly_DecodeEvent or in a cancel on key release.
				if (e.KeyCode == System.Windows.Forms.Keys.Print)
				{
					this.KeyDown -= new KeyEventHandler(this.frmEntry_KeyDown);
					oDecodeAssembly.ScanBarcode();
					e.Handled = true;
				}
				// Enter takes a picture only while the camera is connected; on other tabs Enter is
				// still consumed.
				if (e.KeyCode == System.Windows.Forms.Keys.Enter)
				{
					this.KeyDown -= new KeyEventHandler(this.frmEntry_KeyDown);
					if (bCameraEnabled) SnapImage();
					e.Handled = true;
				}
				// Tab toggles the camera light, so the Tab key does not move focus on this form.
				if (e.KeyCode == System.Windows.Forms.Keys.Tab)
				{
					this.KeyDown -= new KeyEventHandler(this.frmEntry_KeyDown);
					ToggleLight();
					e.Handled = true;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Rehooks KeyDown after the keys that unhooked it, so each press acts once.
		/// </summary>
		private void frmEntry_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			try
			{
				if (e.KeyCode == System.Windows.Forms.Keys.Print)
				{
					// Releasing the scan key cancels any scan still running; the remove before the
					// add keeps a single subscription.
					oDecodeAssembly.CancelScanBarcode(); 
					this.KeyDown -= new KeyEventHandler(this.frmEntry_KeyDown);
					this.KeyDown += new KeyEventHandler(this.frmEntry_KeyDown);
					e.Handled = true;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			try
			{
				// For Enter and Tab the handler is added without a remove first, relying on
				// KeyDown having unhooked it on the matching press.
				if (e.KeyCode == System.Windows.Forms.Keys.Enter || e.KeyCode == System.Windows.Forms.Keys.Tab)
				{
					this.KeyDown += new KeyEventHandler(this.frmEntry_KeyDown);
					e.Handled = true;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		#endregion

		#region MeterModel

		/// <summary>
		/// Fills lstResolution with "Descr|Code|UniqueID" strings from the Config rows of the
		/// resolution config ID; the third field is what Save stores and what
		/// SetMeterModelSelectedFromIndex matches.
		/// </summary>
		public void PopulateMeterModelList()
		{
			string tableRet = "Config";
			// Deleted rows are excluded; the config ID comes from Globals so the same table holds
			// several lists.
			string whereRet = " ConfigID = " + Globals.iConfigIDMeterResolution.ToString() + " and Deleted = 0";
			string sColsRet = "UniqueID, Code, ConfigID, Descr, Long1, UniqueID";

			SqlCeDataReader dr = null;
			string sErr = "";
			int iErrNum = 0;
			int iCount = 0;
			if (GlobalVars.dbi.SelectReturnReader(tableRet, whereRet, sColsRet, ref dr, ref sErr, ref iErrNum))
			{
				while (dr.Read())
				{
					iCount++;
					// Example entry: Descr "5/8", Code "A", UniqueID 17 gives "5/8|A|17".
					lstResolution.Items.Add(dr["Descr"].ToString() + "|" + dr["Code"].ToString()+ "|" + dr["UniqueID"].ToString());
				}
				dr.Close();
				dr.Dispose();
			}
			else
			{
				//Use current if it cannot find meter model included
				foreach (KeyValuePair<string, string> kvp in Globals.dMeterModel)
				{
					// When the query fails, entries come from Globals.dMeterModel and the third
					// field is the entry's position (0, 1, 2...) rather than a database ID.
					lstResolution.Items.Add(kvp.Value + "|" + kvp.Key + "|" + iCount.ToString());
					iCount++;
				}
			}
		}
		/// <summary>
		/// Rebuilds the extra-items list as two columns, description and UniqueID; the ID column is
		/// what Save joins into the stored string and Load matches.
		/// </summary>
		public void PopulateXtraItemsList()
		{
			string tableRet = "Config";
			string whereRet = " ConfigID = " + Globals.iConfigIDXtraItems.ToString() + " and Deleted = 0";
			string sColsRet = "UniqueID, Code, ConfigID, Descr, Long1, UniqueID";

			SqlCeDataReader dr = null;
			string sErr = "";
			int iErrNum = 0;
			ListViewItem lvi;
			int iCount = 0;
			lstXtraItems.Items.Clear();
			string[] sArray = new string[2];
			sArray[0] = "";
			sArray[1] = "";

			if (GlobalVars.dbi.SelectReturnReader(tableRet, whereRet, sColsRet, ref dr, ref sErr, ref iErrNum))
			{
				while (dr.Read())
				{
					iCount++;
					sArray[0] = dr["Descr"].ToString();
					sArray[1] = dr["UniqueID"].ToString();
					// The same two-element array is refilled for each row before creating each
					// ListViewItem.
					lvi = new ListViewItem(sArray);
					lstXtraItems.Items.Add(lvi);
				}
				dr.Close();
				dr.Dispose();
			}
		}
		/// <summary>
		/// Same as PopulateXtraItemsList but for the extra-services config ID and list view.
		/// </summary>
		public void PopulateXtraServicesList()
		{
			string tableRet = "Config";
			string whereRet = " ConfigID = " + Globals.iConfigIDXtraServices.ToString() + " and Deleted = 0";
			string sColsRet = "UniqueID, Code, ConfigID, Descr, Long1, UniqueID";

			SqlCeDataReader dr = null;
			string sErr = "";
			int iErrNum = 0;
			ListViewItem lvi;
			int iCount = 0;
			lstXtraServices.Items.Clear();
			string[] sArray = new string[2];
			sArray[0] = "";
			sArray[1] = "";

			if (GlobalVars.dbi.SelectReturnReader(tableRet, whereRet, sColsRet, ref dr, ref sErr, ref iErrNum))
			{
				while (dr.Read())
				{
					iCount++;
					sArray[0] = dr["Descr"].ToString();
					sArray[1] = dr["UniqueID"].ToString();
					lvi = new ListViewItem(sArray);
					lstXtraServices.Items.Add(lvi);
				}
				dr.Close();
				dr.Dispose();
			}
		}
		/// <summary>
		/// Returns the position, within Globals.dMeterModel, of the key equal to the selected
		/// entry's Code field, or -1 when nothing is selected or no key matches.
		/// </summary>
		public int FindIndexofMeterModelList()
		{
			int iRet = -1;
			if (lstResolution.SelectedIndex < 0) { return iRet; }
			String s1 = (String) lstResolution.SelectedItem;
			string[] arr = s1.Split('|');
			string sKey = arr[1];

			int iCounter = 0;
			foreach (KeyValuePair<string, string> kvp in Globals.dMeterModel)
			{
				// The loop does not stop on a match, so with duplicate keys the last position
				// wins.
				if (kvp.Key == sKey) { iRet = iCounter; }
				iCounter++;
			}
			return iRet;
		}
		/// <summary>
		/// Selects the lstResolution entry whose third field equals the given ID; with no match the
		/// current selection stays.
		/// </summary>
		public void SetMeterModelSelectedFromIndex(int iUniqueID)
		{
			string[] arr;
			int iCounter;
			int iUID = 0;

			for (iCounter = 0; iCounter < lstResolution.Items.Count; iCounter++)
			{
				String s1 = (String)lstResolution.Items[iCounter];
				arr = s1.Split('|');
				// A non-numeric third field counts as 0, so an ID of 0 can select such an entry;
				// with several matches the last one is selected.
				try { iUID = Convert.ToInt32(arr[2]); }
				catch { iUID = 0; }
				if (iUID == iUniqueID) { lstResolution.SelectedIndex = iCounter; }
			}
		}
		#endregion

		#region interface updates
		private void label1_ParentChanged(object sender, System.EventArgs e)
		{
		}
		#endregion

		#region private_sanity
		/// <summary>
		/// Appends one line per problem to sErrMessage, separating lines with newlines, and returns
		/// true only if the message is still empty; callers pass an empty string.
		/// </summary>
		private bool ValidateFields(ref string sErrMessage)
		{

			if (txtNewReading.Text.Length == 0)
			{
				if (sErrMessage.Length > 0) { sErrMessage += "\n"; }
				sErrMessage += "New Reading required.";
			}
			else
			{
				// Readings must parse as 32-bit integers, so values over 2147483647 or with spaces
				// or signs in odd places are rejected.
				try { Convert.ToInt32(txtNewReading.Text); }
				catch
				{
					if (sErrMessage.Length > 0) { sErrMessage += "\n"; }
					sErrMessage += "New Reading is invalid.";
				}
			}
			if (txtOldReading.Text.Length == 0)
			{
				if (sErrMessage.Length > 0) { sErrMessage += "\n"; }
				sErrMessage += "Old Reading required.";
			}
			else
			{
				try { Convert.ToInt32(txtOldReading.Text); }
				catch
				{
					if (sErrMessage.Length > 0) { sErrMessage += "\n"; }
					sErrMessage += "Old Reading is invalid.";
				}
			}
			if (txtNewAMR.Text.Length == 0)
			{
				if (sErrMessage.Length > 0) { sErrMessage += "\n"; }
				sErrMessage += "New AMR required.";
			}
			if (txtNewSN.Text.Length == 0)
			{
				if (sErrMessage.Length > 0) { sErrMessage += "\n"; }
				sErrMessage += "New Serial# required.";
			}
			if (txtNewRouteID.Text.Length == 0)
			{
				if (sErrMessage.Length > 0) { sErrMessage += "\n"; }
				sErrMessage += "New RouteID required.";
			}
			if (lstResolution.SelectedIndex == -1)
			{
				if (sErrMessage.Length > 0) { sErrMessage += "\n"; }
				sErrMessage += "Resolution required.";
			}
			string s = "";
			// The checked IDs are joined with "#" only to measure length; for example seventeen
			// two-digit IDs give 17 x 3 = 51 characters, which exceeds 50 and fails.
			foreach (ListViewItem lvi in lstXtraServices.Items)
				if (lvi.Checked) s += lvi.SubItems[1].Text + "#";
			if (s.Length > 50)
			{
				if (sErrMessage.Length > 0) { sErrMessage += "\n"; }
				sErrMessage += "Too many services selected.";
			}
			s = "";
			foreach (ListViewItem lvi in lstXtraItems.Items)
				if (lvi.Checked) s += lvi.SubItems[1].Text + "#";
			if (s.Length > 50)
			{
				if (sErrMessage.Length > 0) { sErrMessage += "\n"; }
				sErrMessage += "Too many items selected.";
			}
			// Because the message is checked instead of a local flag, a non-empty message passed
			// in makes validation fail.
			if (sErrMessage.Length > 0) { return false; } else { return true; }
		}
		#endregion

		#region UI Events

		/// <summary>
		/// Validates, builds an AccountItemClass from the controls, writes it, and on success
		/// releases the scanner and camera and closes the form; a validation or write failure keeps
		/// the form open.
		/// </summary>
		private void menuItemSave_Click(object sender, System.EventArgs e)
		{
			string sMessage, sMessageTitle;
			MessageBoxButtons oButtons;
			AccountItemClass aic = new AccountItemClass();
			string sErrMess = "";
			int iRowsAffected = 0;
			aic.sExtraServices = "";
			aic.sExtraItems = "";
			string s;

			bool bCameraDisableSuccess = true;

			if (!ValidateFields(ref sErrMess))
			{
				sMessage = sErrMess;
				sMessageTitle = "Incomplete required Fields";
				oButtons = MessageBoxButtons.OK;
				MessageBox.Show(sMessage,
								sMessageTitle,
								oButtons,
								MessageBoxIcon.Warning,
								MessageBoxDefaultButton.Button1);
				return;
			}
			// The row to update is the account loaded in frmEntry_Load.
			aic.iUniqueID = GlobalVars.iCurrentAccountID;
			aic.iNewMeterResolutionID = 0;
			// The stored resolution ID is the third "|" field of the selected entry, 0 if it is
			// not numeric.
			if (lstResolution.SelectedIndex >= 0)
			{
				String s1 = (String)lstResolution.SelectedItem;
				string[] arr = s1.Split('|');
				try { aic.iNewMeterResolutionID = Convert.ToInt32(arr[2]); }
				catch { aic.iNewMeterResolutionID = 0; }
			}
			// The device type is stored as the list index, so -1 is saved when nothing is
			// selected.
			aic.iDeviceTypeID = lstDeviceType.SelectedIndex;
			try { aic.iNewReading = Convert.ToInt32(txtNewReading.Text); }
			catch { aic.iNewReading = 0; }
			try { aic.iOldReading = Convert.ToInt32(txtOldReading.Text); }
			catch { aic.iOldReading = 0; }
			aic.sNewAMRSN = txtNewAMR.Text;
			aic.sAMRSN = txtOldAMR.Text;
			aic.sNewMeterSN = txtNewSN.Text;
			aic.sNewRouteID = txtNewRouteID.Text;
			aic.sLatitude = txtLatitude.Text;
			aic.sLongitude = txtLongitude.Text;
			// Status change time is recorded as local time in yyyy-MM-dd HH:mm:ss form.
			aic.sStampStatusChange = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			try { aic.iOldReading = Convert.ToInt32(txtOldReading.Text); }
			catch { aic.iOldReading = 0; }
			try { aic.iNewReading = Convert.ToInt32(txtNewReading.Text); }
			catch { aic.iNewReading = 0; }
			// Once an account has uploaded OK, the checkbox no longer changes its status; iStatus
			// is then not assigned here.
			if (iPreviousStatus != (int)db.eStatusID.eStatusUploadedOK)
			{
				if (chkMarkComplete.Checked)
					aic.iStatus = (int)db.eStatusID.eStatusMarkComplete;
				else
					aic.iStatus = (int)db.eStatusID.eStatusNotComplete;
			}
			// Checked IDs are stored wrapped in semicolons, such as ";12;34;" for IDs 12 and 34 or
			// ";" for none, which is the form frmEntry_Load searches for with ";" + ID + ";".
			s = ";";
			foreach (ListViewItem lvi in lstXtraItems.Items)
				if (lvi.Checked) s += lvi.SubItems[1].Text +";";
			aic.sExtraItems = s;
			s = ";";
			foreach (ListViewItem lvi in lstXtraServices.Items)
				if (lvi.Checked) s += lvi.SubItems[1].Text + ";";
			aic.sExtraServices = s;
			// On write failure the method returns before touching the hardware, so the scanner and
			// camera stay in their current state.
			if (!GlobalVars.dbi.AccountUpdateEditedFields(aic, ref sErrMess, ref iRowsAffected))
			{
				sMessage = "Unable to Update Account with new values:" + sErrMess;
				sMessageTitle = "Save Failure";
				oButtons = MessageBoxButtons.OK;
				MessageBox.Show(sMessage,
								sMessageTitle,
								oButtons,
								MessageBoxIcon.Warning,
								MessageBoxDefaultButton.Button1);
				return;
			}
			#region scanner disable
			// Disposal errors are ignored; the flag is cleared either way so frmEntry_Closed does
			// not dispose again.
			if (bScannerAvailable) { try { oDecodeAssembly.Dispose(); } catch { } bScannerAvailable = false; }
			#endregion
			#region camera disable
			if (bCameraEnabled)
			{
				bCameraDisableSuccess = CameraDisable(ref sErrMess);
				if (!bCameraDisableSuccess) MessageBox.Show("CameraDisable failed: " + sErrMess, "Camera Exception", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
			}
			#endregion
			#region camera clean
			if (bCameraEnabled) { try { camera.Dispose(); } catch { } bCameraEnabled = false; }
			#endregion
			// Save clears the skip flag, so a Skip followed by reopening and saving is not
			// reported as skipped.
			bSkipPending = false;
			this.Close();
		}

		/// <summary>
		/// Leaves without saving: releases the scanner, clears the skip flag and closes; the camera
		/// block after Close runs only if frmEntry_Closed has not already cleared bCameraEnabled.
		/// </summary>
		private void menuItemBack_Click(object sender, System.EventArgs e)
		{
			string sErrMess = "";
			bool bCameraDisableSuccess = true;

			#region scanner disable
			if (bScannerAvailable) { try { oDecodeAssembly.Dispose(); } catch { } bScannerAvailable = false; }
			#endregion
			bSkipPending = false;
			this.Close();
			#region camera disable
			if (bCameraEnabled)
			{
				bCameraDisableSuccess = CameraDisable(ref sErrMess);
				if (!bCameraDisableSuccess) MessageBox.Show("CameraDisable failed: " + sErrMess, "Camera Exception", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
			}
			#endregion
			#region camera clean
			if (bCameraEnabled) { try { camera.Dispose(); } catch { } bCameraEnabled = false; }
			#endregion
		}

		private void tabPageAccount_Click(object sender, System.EventArgs e)
		{
		
		}

		/// <summary>
		/// Loads the current account into the controls and then its note. The lookup lists must
		/// already be filled, because resolution and extra items are chosen by matching their
		/// entries.
		/// </summary>
		private void frmEntry_Load(object sender, System.EventArgs e)
		{
			// Load Account
			string tableRet1 = "Account";
			string whereRet1 = " UniqueID = " + GlobalVars.iCurrentAccountID.ToString() + " and Deleted = 0 ";
			string sColsRet1 = "Name, Address1, Address2, AccountCode, ServiceNo, PrvReading, OldReading, NewReading, MeterSN, NewMeterSN, AMRSN, NewAMRSN, Status, RouteID, NewRouteID, NewMeterResolutionID, DeviceTypeID, Latitude, Longitude, ExtraServices, ExtraItems";
			SqlCeDataReader drAccount = null;
			string sErr = "";
			int iCount = 0;
			int iErrNum = 0;
			// The GPS button is usable only when GPS is enabled and opening it was not declined.
			if (Globals.bGPSOpenDeclined || !Globals.bGPSEnabled)
			{
				btnSetLatLong.Enabled = false;
			}
			else
			{
				btnSetLatLong.Enabled = true;
			}
			// If several rows match, the controls show the last row read.
			if (GlobalVars.dbi.SelectReturnReader(tableRet1, whereRet1, sColsRet1, ref drAccount, ref sErr, ref iErrNum))
			{
				while (drAccount.Read())
				{
					txtName.Text = drAccount["Name"].ToString();
					txtAddress1.Text = drAccount["Address1"].ToString();
					txtAddress2.Text = drAccount["Address2"].ToString();
					txtAcctSrv.Text = drAccount["AccountCode"].ToString();
					int iTemp=Convert.ToInt32(drAccount["ServiceNo"].ToString());
					txtPrvReading.Text = drAccount["PrvReading"].ToString();
					txtOldReading.Text = drAccount["OldReading"].ToString();
					txtNewReading.Text = drAccount["NewReading"].ToString();
					// An empty stored new reading becomes "0" or stays empty depending on
					// Globals.bDefaultNewReadingToZero.
					if (txtNewReading.Text.Length == 0)
					{
						if (!Globals.bDefaultNewReadingToZero)
						txtNewReading.Text = "";
						else
						txtNewReading.Text = "0";
					}
					txtOldSN.Text = drAccount["MeterSN"].ToString();
					txtNewSN.Text = drAccount["NewMeterSN"].ToString();
					txtOldAMR.Text = drAccount["AMRSN"].ToString();
					txtNewAMR.Text = drAccount["NewAMRSN"].ToString();

					// Only the mark-complete status ticks the box; every other status leaves it
					// clear.
					int iStatus = Convert.ToInt32(drAccount["status"].ToString());
					if (iStatus == (int)db.eStatusID.eStatusMarkComplete) { chkMarkComplete.Checked = true; }
					else { chkMarkComplete.Checked = false; }
					
					txtOldRouteID.Text = drAccount["RouteID"].ToString();
					txtNewRouteID.Text = drAccount["NewRouteID"].ToString();
					txtLatitude.Text = drAccount["Latitude"].ToString();
					txtLongitude.Text = drAccount["Longitude"].ToString();
					string sXS = drAccount["ExtraServices"].ToString();
					string sXI = drAccount["ExtraItems"].ToString();

					// A missing or non-numeric resolution ID becomes -1, which matches no entry
					// and leaves the list unselected.
					try { iTemp = Convert.ToInt32(drAccount["NewMeterResolutionID"].ToString()); } catch { iTemp = -1; }
					try { iPreviousStatus = Convert.ToInt32(drAccount["Status"].ToString()); } catch { iPreviousStatus = 0; }
					SetMeterModelSelectedFromIndex(iTemp);
					try { iTemp = Convert.ToInt32(drAccount["DeviceTypeID"].ToString()); }
					catch { iTemp = -1; }
					// The stored device type is used directly as the list index, with -1 meaning
					// no selection.
					lstDeviceType.SelectedIndex = iTemp;
					// An item is checked when its ID appears between semicolons in the stored
					// string, so ID 2 matches ";2;" but not ";12;".
					foreach (ListViewItem lvi in lstXtraServices.Items)
					{
						string s = lvi.SubItems[1].Text;
						if (sXS.IndexOf(";" + s + ";") > -1) { lvi.Checked = true; }
					}
					foreach (ListViewItem lvi in lstXtraItems.Items)
					{
						string s = lvi.SubItems[1].Text;
						if (sXI.IndexOf(";" + s + ";") > -1) { lvi.Checked = true; }
					}

				}
				drAccount.Close();
				drAccount.Dispose();
				// The note is first looked up for service number 1 of an account code ending with
				// this one (a LIKE with a leading wildcard); quotes in the code are doubled so
				// they stay inside the string literal.
				bool bNote = false;

				string tableRet = "Note";
				string whereRet = " AccountCode like '%" + txtAcctSrv.Text.ToString().Replace("'", "''") + "' and ServiceNo = 1 and Deleted = 0 ";
				string sColsRet = "Note";
				SqlCeDataReader dr = null;
				sErr = "";
				iCount = 0;
				iErrNum = 0;
				if (GlobalVars.dbi.SelectReturnReader(tableRet, whereRet, sColsRet, ref dr, ref sErr, ref iErrNum))
				{
					while (dr.Read())
					{
						txtNote.Text = dr["Note"].ToString();
						bNote = true;

					}
					dr.Close();
					dr.Dispose();
				}
				// Without a service-1 note, any note for the account code is used; with several
				// rows the last one read is shown.
				if (!bNote)
				{
					tableRet = "Note";
					whereRet = " AccountCode like '%" + txtAcctSrv.Text.ToString().Replace("'", "''") + "' and Deleted = 0 ";
					sColsRet = "Note";
					dr = null;
					sErr = "";
					iCount = 0;
					iErrNum = 0;
					if (GlobalVars.dbi.SelectReturnReader(tableRet, whereRet, sColsRet, ref dr, ref sErr, ref iErrNum))
					{
						while (dr.Read())
						{
							txtNote.Text = dr["Note"].ToString();
							bNote = true;

						}
						dr.Close();
						dr.Dispose();
					}
				}
			}
			else
			{
				// Shown when the account query itself fails; the fields then stay empty.
				string sMessage = "No Accounts match.";
				string sMessageTitle = "Find Results";
				MessageBoxButtons oButtons = MessageBoxButtons.OK;
				MessageBox.Show(sMessage,
								sMessageTitle,
								oButtons,
								MessageBoxIcon.Warning,
								MessageBoxDefaultButton.Button1);			
			}
		}

		private void tabPageFinish_Click(object sender, System.EventArgs e)
		{
		}
		private void txtOldReading_TextChanged(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Fills latitude, longitude and satellite count either from the built-in position object
		/// or from the external GPS helper, requiring at least three satellites.
		/// </summary>
		private void btnSetLatLong_Click(object sender, System.EventArgs e)
		{
			string[] arrSats = new string[12];
			string sLatitude = "", sLongitude = "";
			bool bRetVal = true, bUsable=false;
			int iRetVal = 0, iSatsInView = 0, iSatsInSol = 0;
			int iErrCount = 0;
			TimeSpan tSpan;

			// The built-in path only reads the last position already held in Globals.position; it
			// does not wait for a new fix.
			if (Globals.bGPSBuiltIn )
			{
				if (Globals.position != null)
				{
					if (Globals.position.SatellitesInSolutionValid && Globals.position.SatellitesInViewValid && Globals.position.SatelliteCountValid)
					{
						try { txtSatellites.Text = Globals.position.GetSatellitesInSolution().Length + "/" + Globals.position.GetSatellitesInView().Length; }
						catch { txtSatellites.Text = ""; }
					}
					else
						txtSatellites.Text = "";
					// Fewer than three satellites in the solution leaves the coordinate boxes
					// unchanged.
					if (Globals.position.GetSatellitesInSolution().Length < 3)
					{
						MessageBox.Show("3 GPS satellites must be used in the calculation.");
					}
					else
					{
						if (Globals.position.LatitudeValid)
						{
							string slat = Globals.position.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
							// Coordinates are formatted with the invariant culture, so the decimal
							// point is always a dot, and cut to 12 characters, for example
							// 41.123456789012 becomes 41.123456789.
							if (slat.Length > 12) { txtLatitude.Text = slat.Substring(0, 12); }
							else { txtLatitude.Text = slat; }
						}
						else
						{
							txtLatitude.Text = "";
						}
						if (Globals.position.LongitudeValid)
						{
							string slong = Globals.position.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
							if (slong.Length > 12) { txtLongitude.Text = slong.Substring(0, 12); }
							else { txtLongitude.Text = slong; }
						}
						else { txtLongitude.Text = ""; }
					}
				}
			}
			else
			{
				// The external path clears the boxes first, so a failed read leaves them empty
				// rather than showing old values.
				iRetVal = iSatsInView = iSatsInSol = 0;
				tSpan = new TimeSpan();
				sLatitude = sLongitude = "";
				for (int i = 0; i < 12; i++) { arrSats[i] = ""; }
				txtLatitude.Text = txtLongitude.Text = txtSatellites.Text = "";
				Cursor.Current = Cursors.WaitCursor;
				tSpan = TimeSpan.FromSeconds(0);
				bRetVal = Globals.gps.GetLatLong(ref sLatitude, ref sLongitude, ref iSatsInSol, ref iSatsInView, ref tSpan);
				if (bRetVal)
				{
					// A fix that took more than five seconds is treated as a failure and triggers
					// the message below.
					if (tSpan.TotalSeconds > 5)
					{
						iErrCount++;
						bRetVal = false;
					}
					else if (iSatsInView < 3)
					{
						// A quick fix with fewer than three satellites in view warns but still
						// leaves the boxes empty.
						MessageBoxButtons oButtons = MessageBoxButtons.OK;
						MessageBox.Show("Insufficient Number of Satellites", "GPS Satellites", oButtons, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
					}
					else
					{
						txtLatitude.Text = sLatitude;
						txtLongitude.Text = sLongitude;
						txtSatellites.Text = iSatsInView.ToString();
					}
				}
			}
			// Only the external path can clear bRetVal, so this message is never shown for the
			// built-in GPS.
			if (!bRetVal)
			{
				MessageBoxButtons oButtons = MessageBoxButtons.OK;
				MessageBox.Show("Failed to determine Lat/Long values.", "GPS Failed", oButtons, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
			}
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Connects the camera when the camera tab (index 3) is selected and disconnects it when
		/// any other tab is selected, keeping bCameraEnabled in step.
		/// </summary>
		private void tabControl_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			bool bEnableSuccess = true;
			string sErrMess = "";
			// Index 3 depends on the order tabs are added in InitializeComponent.
			if (tabEntry.SelectedIndex == 3) //camera tab
			{
				if (!bCameraEnabled && bCameraAvailable)
				{
					bEnableSuccess = CameraEnable(ref sErrMess);
					if (bEnableSuccess)
					{
						bEnableSuccess = true;
						bCameraEnabled = true;
					}
					else
						MessageBox.Show("CameraEnable failed: " + sErrMess, "Camera Exception", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				}
			}
			else //not camera
			{
				if (bCameraEnabled && bCameraAvailable)
				{
					bEnableSuccess = CameraDisable(ref sErrMess);
					if (bEnableSuccess)
					{
						bEnableSuccess = true;
						bCameraEnabled = false;
					}
					else
						MessageBox.Show("CameraDisable failed: " + sErrMess, "Camera Exception", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				}
			}
		}

		/// <summary>
		/// Disconnects the scanner, connects the camera to the picture box, reads its ID, turns on
		/// colour capture, sets the light off in manual mode and starts the preview; returns false
		/// with a short reason in sMsg on the first failing step.
		/// </summary>
		private bool CameraEnable(ref string sMsg)
		{	
			bool bRetVal=true;
			#region scanner disable
			// The scanner is disconnected before the camera connects, and CameraDisable reconnects
			// it.
			if (bScannerAvailable) oDecodeAssembly.Disconnect(); 
			#endregion
			#region connect camera
			try
			{
				camera.Connect(picImage.Handle, null, null );
			}
			catch (HandHeldProducts.Embedded.Camera.CameraException e1)
			{
				sMsg = e1.ToString();
				MessageBox.Show(sMsg);
				sMsg = "Camera - failed to connect";
				// If the camera cannot connect, the scanner is reconnected straight away so
				// scanning keeps working.
				if (bScannerAvailable) oDecodeAssembly.Connect();
				bRetVal=false;
				return bRetVal;
			}
			#endregion

			#region  camera ID
			long cameraId;
			try
			{
				camera.GetCameraID( out cameraId );
			}
			catch (HandHeldProducts.Embedded.Camera.CameraException e1)
			{
				sMsg = e1.ToString();
				sMsg = "Camera - failed to get Camera ID";
				bRetVal = false;
				return bRetVal;
			}
			#endregion

			#region set camera properties
			#region enable color
			try
			{
				camera.SetProperty(CameraProperty.ColorCaptureEnable, 1, PropertyMode.Manual);
			}
			catch (HandHeldProducts.Embedded.Camera.CameraException e1)
			{
				sMsg = e1.ToString();
				sMsg = "Camera - failed to enable color";
				bRetVal = false;
				return bRetVal;
			}
			#endregion
			#region flash manual
			try
			{
				camera.SetProperty( CameraProperty.IlluminationMode, 0, PropertyMode.Manual );
			}
			catch (HandHeldProducts.Embedded.Camera.CameraException e1)
			{
				sMsg = e1.ToString();
				sMsg = "Camera - failed to set Illumination to Manual";
				bRetVal = false;
				return bRetVal;
			}
			#endregion
			#endregion

			#region  start preview
			try
			{
				// A failed preview start is only reported; the method still returns true, so the
				// form treats the camera as enabled.
				stillImageCallback = new CameraAssembly.StillImageCallback(this.OnStillImageCallback);
				camera.StartPreview();
			}

			catch (HandHeldProducts.Embedded.Camera.CameraException e)
			{
				MessageBox.Show("Start preview failed: " + e.Message, "Camera Exception", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
			}
			#endregion
			return bRetVal;
		}

		/// <summary>
		/// Stops the preview, disconnects the camera and reconnects the scanner, returning false
		/// with a short reason at the first step that throws.
		/// </summary>
		private bool CameraDisable(ref string sMsg)
		{
			bool bRetVal=true;

			#region  stop preview
			try
			{
				camera.StopPreview();
			}
			catch (HandHeldProducts.Embedded.Camera.CameraException e)
			{
				sMsg = e.ToString();
				sMsg = "Camera - Stop preview failed.";
				bRetVal = false;
				return bRetVal;
			}
			#endregion

			#region  disconnect
			try
			{
				camera.Disconnect();
			}
			catch (HandHeldProducts.Embedded.Camera.CameraException e)
			{
				sMsg = e.ToString(); 
				sMsg = "Camera Exception Disconnect failed.";
				bRetVal = false;
				return bRetVal;
			}
			#endregion
			#region scanner connect
			// The scanner is reconnected only after both camera steps succeed.
			if (bScannerAvailable) oDecodeAssembly.Connect();
			#endregion
			return bRetVal;
			}

		private void btnSnap_Click(object sender, System.EventArgs e)
		{
		}

		private void OnStillImageCallback(System.IntPtr pData, long len, int height, int width, int stride)
		{
		}

		private void camera_CameraEvent(object sender, CameraAssembly.CameraEventArgs e)
		{
			switch (e.TaskCode)
			{
				case CameraAssembly.TaskCodes.CameraEventUserCancel:
					break;

				case CameraAssembly.TaskCodes.CameraEventExit:
					break;
				default:
					break;
			}
		}

		private void tabCamera_Click(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Saves a JPEG named from the account ID, a two-digit per-account sequence and the time,
		/// after scanning the image folder for the highest sequence already used. Example: account
		/// 42 with an existing file ending "0000004203101530.jpg" saves the next picture as
		/// "0000004204" plus HHmmss plus ".jpg".
		/// </summary>
		private bool SnapImage()
		{
			bool bReturn = true;
			int x = 0, y = 0;
			string sAcct, sImageName, sDay, sCurDay, sFileName;
			string[] sFilein;
			int iMaxImage = 0;
			int iCurImage = 0;
			bool bOver99= false;

			// The account ID is padded to eight digits, so 42 becomes "00000042" and every name
			// has a fixed layout.
			sAcct = GlobalVars.iCurrentAccountID.ToString("D8");
			// An unreadable or missing image folder stops the snap before the camera is used.
			try { sFilein = Directory.GetFiles(Globals.sImageFolder); }
			catch (Exception)
			{
				MessageBox.Show("Invalid Directory: " + Globals.sImageFolder);
				bReturn = false;
				return bReturn;
			}
			// The sequence starts at "00", so the first picture for an account gets sequence 01.
			sDay = iMaxImage.ToString("00");
			//dig through directory files
			foreach (string sFile in sFilein)
			{
				// Only the last 20 characters are examined: 8 account digits, 2 sequence digits, 6
				// time digits and ".jpg".
				if (sFile.Length >=20)
				{
					sImageName = sFile.Substring(sFile.Length - 20);
					if (sImageName.Substring(0,8)==sAcct)
					{
						sCurDay = sImageName.Substring(8, 2);
						// Sequences are compared as two-character strings, which orders the same
						// as numbers because both are zero-padded.
						if (sCurDay.CompareTo(sDay)>0)
						{
							// Finding sequence 99 for this account stops the scan and refuses the
							// picture, capping each account at 99 images.
							if (sCurDay == "99") { bOver99 = true; break;}
							sDay = sCurDay;
						}
					}
				}
			}
			if (bOver99)
			{
				MessageBox.Show("Only 99 images per install permitted.  Image not saved.", "Only 99 images", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				bReturn = false;
				return bReturn;
			}
			// The next sequence is one above the highest found, for example "07" gives 8, written
			// as "08".
			iCurImage = (int.Parse(sDay)+1);
			// The folder path is joined directly to the name, so Globals.sImageFolder must end
			// with a path separator.
			sFileName = Globals.sImageFolder + sAcct + iCurImage.ToString("00") + DateTime.Now.ToString("HHmmss") + ".jpg";
			// The Snap button is hidden during capture to block a second tap, and shown again
			// whether or not the capture succeeded.
			btnSnap.Visible = false;
			#region get camera resolution
			try { camera.GetResolutionDimensions(out x, out y, -1); }
			catch (HandHeldProducts.Embedded.Camera.CameraException e)
			{
				MessageBox.Show("Snap failed: " + e.Message, "Camera Exception", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				bReturn = false;
			}
			#endregion

			#region snap picture
			try {
				JPGQuality quality = JPGQuality.Medium;
				camera.SnapPicture(sFileName, quality);
			}
			catch (HandHeldProducts.Embedded.Camera.CameraException e)
			{
				MessageBox.Show("Snap " + sFileName + " failed: " + e.Message, "Camera Exception", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				bReturn = false;
			}
			#endregion
			btnSnap.Visible = true;
			MessageBeep();
			return bReturn;
		}
		/// <summary>
		/// Switches the camera light between on (1) and off (0) in manual mode; it does nothing
		/// while the camera is disconnected and always returns true.
		/// </summary>
		private bool ToggleLight()
		{
			int iValue = 0;
			int iMode = 0;
			bool bReturn = true;

			if (!bCameraEnabled) { return bReturn; }
			// If reading the current value fails, iValue stays 0 and the light is switched on.
			try { camera.GetProperty(CameraProperty.IlluminationMode, out iValue, out iMode); }
			catch (HandHeldProducts.Embedded.Camera.CameraException e) { MessageBox.Show("Can't get flash value: " + e.Message, "Camera Exception", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1); }
			// Any value other than 1 is treated as off, so it becomes 1.
			if (iValue == 1) { iValue = 0; }
			else { iValue = 1; }
			try
			{
				camera.SetProperty(CameraProperty.IlluminationMode, iValue, PropertyMode.Manual);
			}
			catch (HandHeldProducts.Embedded.Camera.CameraException e) { MessageBox.Show("Can't set flash: " + e.Message, "Camera Exception", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1); } 
			return bReturn;
		}


		private void btnLight_Click(object sender, System.EventArgs e)
		{
			ToggleLight();
		}

		private void btnSnap_Click_1(object sender, System.EventArgs e)
		{
			SnapImage();
		}

		/// <summary>
		/// Runs after the form closes by any route: disconnects the camera if still connected, then
		/// disposes the camera and scanner, ignoring errors from disposal.
		/// </summary>
		private void frmEntry_Closed(object sender, System.EventArgs e)
		{
			bool bCameraDisableSuccess = true;
			string sErrMess = "";
			if (bCameraEnabled)
			{
				bCameraDisableSuccess = CameraDisable(ref sErrMess);
				if (bCameraDisableSuccess)
				{
					bCameraEnabled = false;
				}
				else
					MessageBox.Show("CameraDisable failed: " + sErrMess, "Camera Exception", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
			}
			try { camera.Dispose(); } catch { }
			if (bScannerAvailable) { try { oDecodeAssembly.Dispose(); } catch { } bScannerAvailable = false; }
		}

		private void buttonCopyRoute_Click(object sender, System.EventArgs e)
		{
			txtNewRouteID.Text = txtOldRouteID.Text;
		}

		private void btnCopySN_Click(object sender, System.EventArgs e)
		{
			txtNewSN.Text = txtOldSN.Text;
		}

		/// <summary>
		/// Right-to-left entry for the reading boxes: each digit is put in front of the text, so
		/// typing 1, 2, 3 shows "321", and backspace removes the first character, the digit typed
		/// last.
		/// </summary>
		private void HandleNumericRtoL(object sender, KeyPressEventArgs e)
		{
			string sFix;
			int iLength = 0;
			string sNumbers = "0123456789";
			string sAlpha = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz!@#$%^&*()_+=/?.,><;:[]{}\\'\"";
			// Character 8 is backspace; it removes the leading character instead of the one before
			// the caret.
			if (e.KeyChar == 8) { //backspace
				sFix = "";
				if (sender.Equals(txtOldReading)) sFix = txtOldReading.Text;
				if (sender.Equals(txtNewReading)) sFix = txtNewReading.Text;
				iLength = sFix.Length;
				if (iLength>0) sFix = sFix.Remove(0, 1);
				if (sender.Equals(txtOldReading)) txtOldReading.Text = sFix;
				if (sender.Equals(txtNewReading)) txtNewReading.Text = sFix;
				e.Handled=true;
			}
			// Digits are handled here and marked handled so the text box does not also insert them
			// at the caret.
			if (sNumbers.IndexOf(e.KeyChar) > -1)//only allow numbers
			{
				sFix = "";
				if (sender.Equals(txtOldReading)) sFix = txtOldReading.Text;
				if (sender.Equals(txtNewReading)) sFix = txtNewReading.Text;
				iLength = sFix.Length;
				sFix=e.KeyChar + sFix;
				if (sender.Equals(txtOldReading)) txtOldReading.Text = sFix;
				if (sender.Equals(txtNewReading)) txtNewReading.Text = sFix;
                e.Handled = true;
             }
			// Letters and the listed punctuation are swallowed; characters in neither string, such
			// as space, are left to the text box.
			if (sAlpha.IndexOf(e.KeyChar) > -1)//block out all alpha/punct chars
				e.Handled = true;
		}

		/// <summary>
		/// Only in right-to-left mode does typing in the old reading go through HandleNumericRtoL;
		/// otherwise the box takes keys normally.
		/// </summary>
		private void txtOldReading_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (Globals.bRtoLReading)
			{
				HandleNumericRtoL(sender, e);
			}
		}

		/// <summary>
		/// Flips the global reading direction, updates the caption and stores it in the Setting
		/// table as "1" or "0".
		/// </summary>
		private void btnReadDirection_Click(object sender, EventArgs e)
		{
			string sTable = "Setting";
			string sCols = "Code";
			string sWhere;
			string sValue;
			string sResult;
			string sErr = "";
			int iRowsAffected = 0;
			Globals.bRtoLReading = !Globals.bRtoLReading;
			if (Globals.bRtoLReading)
			{
				btnReadDirection.Text = "R to L";
			}
			else
			{
				btnReadDirection.Text = "L to R";
			}
			// The setting value is written as the text "1" for right-to-left and "0" for
			// left-to-right.
			sValue = (Globals.bRtoLReading ? "1" : "0");
			sWhere = "SettingID = " + (int)db.eSettingID.eSettingRtoLReading;
			sResult = "";
			// When the setting row can be read it is updated, otherwise a new row is inserted, so
			// there is one row for this setting ID.
			if (GlobalVars.dbi.SelectReturnStringCol(sTable, sWhere, sCols, ref sResult, ref sErr, ref iRowsAffected))
			{
				sResult = "update Setting set Code = '" + sValue + "' where SettingID = " + (int)db.eSettingID.eSettingRtoLReading;
				if (!GlobalVars.dbi.ExecuteNonQuery(sResult, ref sErr, ref iRowsAffected))
				{
					MessageBox.Show("Could not update GPS Enabled Setting");
					return;
				}
			}
			else
			{
				sResult = "insert into Setting (SettingID, Code) values (" + (int)db.eSettingID.eSettingRtoLReading + ", '" + sValue + "')";
				if (!GlobalVars.dbi.ExecuteNonQuery(sResult, ref sErr, ref iRowsAffected))
				{
					MessageBox.Show("Could not update GPS Enabled setting");
					return;
				}
			}
		}

		/// <summary>
		/// Same right-to-left routing as txtOldReading_KeyPress, for the new reading box.
		/// </summary>
		private void txtNewReading_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (Globals.bRtoLReading)
			{
				HandleNumericRtoL(sender, e);
			}
		}

		private void tabExtra_Click(object sender, EventArgs e)
		{
		}

		private void checkBox6_CheckStateChanged(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Closes without saving and sets bSkipPending so the caller can tell this account was
		/// skipped; the scanner and camera are released in frmEntry_Closed.
		/// </summary>
		private void btnSkip_Click(object sender, EventArgs e)
		{
			bSkipPending = true;
			Close();
		}
		#endregion

	}
}
