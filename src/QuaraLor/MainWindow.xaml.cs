/*
 * Configures a modem box over a direct serial cable, Bluetooth LE, or classic Bluetooth by reading
 * its two memory images, editing them through dialogs, and sending change commands back. The flow
 * is: pick a connection type, which creates the port object and moves to CS_TYPE_SELECTED. Pick a
 * port, which opens it and moves to CS_PORT_SELECTED. Connect, which enters command mode and then
 * has initBoxConnection read both images into eeprBuf and veeprBuf. Each edit handler writes into
 * those buffers, sets its change flag and enables Update. updateBoxConfiguration sends one command
 * per raised flag, commits, then rereads the box so the screen and baselines match it again. Every
 * send goes through sendToSmsBoxNoReply, and ConnType decides whether it uses the serial or the
 * BTLE port object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using CallaRel;
using System.IO.Ports;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.IO;
using Microsoft.Win32;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace QuaraLor
{
	using W = System.Windows.Forms;
	using F = System.Windows.Forms;
	using C = System.Windows.Controls;

	public partial class MainWindow
	{
		/// <summary>
		/// Chosen in conSelectDropDownClosed. CT_BTLE routes every write, read and buffer discard
		/// to SmsBtlePort; any other value uses SmsSerialPort.
		/// </summary>
		private connty ConnType;
		private SerialPort SmsSerialPort;
		private SonoBtleLibrary.BtlePort SmsBtlePort;
		public string sprintfString;
		private uint SmsBoxMajorVersion;
		private uint SmsBoxMinorVersion;
		/// <summary>
		/// Result of the last command-mode attempt. initBoxConnection reads memory only when it is
		/// true.
		/// </summary>
		private bool globalBoxHookedOK;
		/// <summary>
		/// Lines of the chosen tag-match file. It is set to null whenever the open-file dialog is
		/// shown, so processing without a newly chosen file reports that there is no data.
		/// </summary>
		private string[] readText;
		private int totalParsedTagIDs;
		private const int slowSendMsDelay = 200;
		/// <summary>
		/// Allocation sizes for the two working buffers. A decoded offset beyond them throws inside
		/// decodeEEPROMImage, which marks the read as failed.
		/// </summary>
		private const int eeprMaxSize = 128;
		private const int veeprMaxSize = 236;
		/// <summary>
		/// Working copy edited by every handler. eeprBufBaseline is a clone taken only after a
		/// successful read.
		/// </summary>
		private byte[] eeprBuf;
		private byte[] eeprBufBaseline;
		/// <summary>
		/// Tag-match memory image. updateVeepromInSmsBox compares it byte by byte with
		/// veeprBufBaseline to decide what to send.
		/// </summary>
		private byte[] veeprBuf;
		private byte[] veeprBufBaseline;
		/// <summary>
		/// Built from veeprBuf only when the "V" read decodes. processTagMatchLists fills its slots
		/// and unloads them back into veeprBuf.
		/// </summary>
		private VeepromAccess Vx;
		private RadioButton checkedDetectionFreqRadioButton;
		private RadioButton checkedHealthFreqRadioButton;
		private bool connectedToSerialPort;
		private bool connectedToSmsBox;
		/// <summary>
		/// Each flag below is raised by one edit handler, is cleared by its own update method, and
		/// is cleared in bulk by resetAllChangeIndicators. updateBoxConfiguration refuses to send
		/// when all are false.
		/// </summary>
		private bool detectionReportIntervalChanged;
		private bool healthReportIntervalChanged;
		private bool secondaryPhoneEnableChanged;
		private bool secondaryPhoneChanged;
		private bool primaryPhoneChanged;
		private bool rawDataReportChanged;
		private bool comm2GfallbackChanged;
		private bool fgnAccessChanged;
		private bool fgnAccessEnableChanged;
		private bool tagMatchEnableChanged;
		private bool dupMatchEnableChanged;
		private bool promiscuousModeEnableChanged;
		private bool tagMatchControlChanged;
		private bool tagMatchFileChanged;
		private bool longpressIntervalChanged;
		private bool bluetoothConnectIntervalChanged;
		private bool bluetoothInactivityIntervalChanged;
		public Stampers ts;

		/// <summary>
		/// Win32 style and message values used by OnSourceInitialized to reshape the title bar, and
		/// by HelpHook to catch the title-bar help click.
		/// </summary>
		private const uint WS_EX_CONTEXTHELP = 0x00000400;
		private const uint WS_MINIMIZEBOX = 0x00020000;
		private const uint WS_MAXIMIZEBOX = 0x00010000;
		private const int GWL_STYLE = -16;
		private const int GWL_EXSTYLE = -20;
		private const int SWP_NOSIZE = 0x0001;
		private const int SWP_NOMOVE = 0x0002;
		private const int SWP_NOZORDER = 0x0004;
		private const int SWP_FRAMECHANGED = 0x0020;
		private const int WM_SYSCOMMAND = 0x0112;
		private const int SC_CONTEXTHELP = 0xF180;

		[DllImport("user32.dll", EntryPoint = "GetWindowLong")]
		private static extern uint GetWindowLong(IntPtr hwnd, int index);

		[DllImport("user32.dll", EntryPoint = "SetWindowLong")]
		private static extern int SetWindowLong(IntPtr hwnd, int index, uint newStyle);

		[DllImport("user32.dll", EntryPoint = "SetWindowPos")]
		private static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);

		private string PortNameNow = string.Empty;
		/// <summary>
		/// Static because DataReceivedHandler is static. The handler sets them on the serial event
		/// thread, and getIntoLegacyCommandMode polls them on the UI thread.
		/// </summary>
		private static bool stringHasBeenMatched = false;
		/// <summary>
		/// Position reached so far in the streaming match of the banner text. Reset to 0 whenever
		/// the handler is attached.
		/// </summary>
		private static int zzzMatchingIndex = 0;

		#region insidious memberanna
		private BoundItems boundItems = new BoundItems();

		public string clickToChoose = "<click to choose>";
		public string DropdownListString = "[click to choose]";
		public string noStringSelected = "[None Selected]";
		public string noPortPresent = "[None Present]";
		public string connTypeLegacy = "Direct Cable Connection";
		public string connTypeBTLE = "Wireless Bluetooth Low Energy Connection";
		public string connTypeBT = "Wireless Bluetooth Standard Connection";
		public string QuitTheApp = "<Quit Program>";
		public string CancelThePick = "<No Selection>";
		public string UpdateSuccess1 = "EEPROM updated";
		public string UpdateSuccess2 = "CFG_NVM updated";

		DispatcherTimer dttd = new DispatcherTimer();

		/// <summary>
		/// Index is the tag type 0 to 15. The lists collect raw IDs in file order, and the sets
		/// hold them sorted with duplicates removed.
		/// </summary>
		List<int>[] tagIdLists = new List<int>[16];
		SortedSet<int>[] tagIdSets = new SortedSet<int>[16];

		/// <summary>
		/// Single byte sent ahead of each prefixed command by sendCSI.
		/// </summary>
		byte[] escapeCSI = new byte[] { 0x1b };
		/// <summary>
		/// Overwritten by decodeEEPROMImage with the count of bytes decoded, not the highest
		/// offset. Three full 16-byte lines give 48, and redisplayEepromContents shows only that
		/// many.
		/// </summary>
		uint eeprSize = 128;
		uint veeprSize = 236;

		/// <summary>
		/// One flag per tag type, so tagMatchControlUpdate sends only the types whose match byte
		/// was edited.
		/// </summary>
		bool[] TypeMatchChanged = new bool[16] {
			false, false, false, false, false, false, false, false,
			false, false, false, false, false, false, false, false
		};
		#endregion

		public MainWindow()
		{
			InitializeComponent();
			// MyInitialize touches named controls, so it must run after InitializeComponent has
			// created them.
			MyInitialize();
		}

		/// <summary>
		/// Puts the window in its unconnected state. The restart choice in both error dialogs also
		/// comes back here, which is why the banner-match flag is cleared again.
		/// </summary>
		private void MyInitialize()
		{
			// Bindings read BoxStatus from boundItems, so setBoxStatus only needs to change that
			// object.
			DataContext = boundItems;

			ts = new Stampers();
			stringHasBeenMatched = false;
			grossHide();
			resetAllChangeIndicators();
			disableBoxUpdate();
			setBoxStatus(connst.CS_UNCONNECTED);
		}

		/// <summary>
		/// Used after the legacy box is sent "p". It waits up to four minutes for the box to print
		/// its banner again, re-enters command mode, and rereads memory. Unlike initBoxConnection,
		/// it does not check the version or unhide panels.
		/// </summary>
		private void MyLegacyRestart()
		{
			stringHasBeenMatched = false;
			resetAllChangeIndicators();
			disableBoxUpdate();
			setBoxStatus(connst.CS_RECONNECTING);
			bool okEepr = false;
			using (WaitCursor waitCursor = new WaitCursor())
			{
				globalBoxHookedOK = getIntoLegacyCommandMode();
				if (globalBoxHookedOK)
				{
					okEepr = fetchEEPROMData();
					cloneEEPROMData();
				}
				// Reading memory fills the controls, and that can raise their handlers, so the
				// flags are cleared again after the read.
				resetAllChangeIndicators();
				disableBoxUpdate();
			}

			if (globalBoxHookedOK & okEepr)
			{
				connectedToSmsBox = true;
				setBoxStatus(connst.CS_MODEM_DEVICE_CONNECTED);
			}
			else
			{
				setBoxStatus(connst.CS_UNRECOVERABLE_ERROR);
				connectedToSmsBox = false;
				// Cancel restarts from the unconnected state, while OK ends the application.
				if (MessageBox.Show("'OK' to exit program, 'Cancel' to restart", "Unrecoverable LegacyRestart Error, Exit Program?", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
				{
					MyInitialize();
					return;
				}
				else
					Application.Current.Shutdown();
			}
		}

		/// <summary>
		/// Rereads memory over the open link without re-entering command mode. A failed reread
		/// leaves the window disconnected in the unrecoverable error state.
		/// </summary>
		private void MyRestart()
		{
			resetAllChangeIndicators();
			disableBoxUpdate();
			setBoxStatus(connst.CS_RECONNECTING);

			// A failed "W" or "V" read leaves connectedToSmsBox false, which blocks later updates
			// and time setting.
			connectedToSmsBox = fetchEEPROMData();
			cloneEEPROMData();
			resetAllChangeIndicators();
			setBoxStatus(connectedToSmsBox ? connst.CS_MODEM_DEVICE_CONNECTED : connst.CS_UNRECOVERABLE_ERROR);
		}

		/// <summary>
		/// Runs after any command-mode attempt. It reads memory only when that attempt succeeded,
		/// and falls into the exit-or-restart dialog otherwise.
		/// </summary>
		private void initBoxConnection()
		{
			bool okEepr = false;

			resetAllChangeIndicators();
			disableBoxUpdate();

			if (globalBoxHookedOK)
			{
				okEepr = fetchEEPROMData();
				cloneEEPROMData();
				// Loading the display can raise checkbox handlers that set change flags.
				resetAllChangeIndicators();
			}


			// An unset version byte (0x00) cannot be configured and ends the program.
			if (globalBoxHookedOK & okEepr)
			{
				if (IsVersionSet)
				{
					connectedToSmsBox = true;
					setBoxStatus(connst.CS_MODEM_DEVICE_CONNECTED);
					grossUnhide();
				}
				else
				{
					// Panels are shown before the error so the version display is visible behind
					// the message. GrVersion stays hidden because the version is unset.
					grossUnhide();
					setBoxStatus(connst.CS_UNRECOVERABLE_ERROR);
					connectedToSmsBox = false;
					MessageBox.Show(string.Format("This application cannot configure firmware v{0}.{1}", SmsBoxMajorVersion, SmsBoxMinorVersion), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					Application.Current.Shutdown();
				}
			}
			else
			{
				setBoxStatus(connst.CS_UNRECOVERABLE_ERROR);
				connectedToSmsBox = false;
				if (MessageBox.Show("'OK' to exit program, 'Cancel' to restart", "Unrecoverable Error, Exit Program?", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
				{
					MyInitialize();
					return;
				}
				else
					Application.Current.Shutdown();
			}
		}

		/// <summary>
		/// Polls the flag set by DataReceivedHandler every 500 ms, up to 480 times, so it gives up
		/// after about 240 seconds. This blocks the calling thread the whole time, and a timeout
		/// returns false without sending anything.
		/// </summary>
		public bool getIntoLegacyCommandMode()
		{
			byte[] commandArray = new byte[] { (byte)'z', (byte)'z', (byte)'z' };
			bool retVal = false;

			setBoxStatus(connst.CS_L_ESTABLISHING_MODEM_CONNECTION);
			using (WaitCursor waitCursor = new WaitCursor())
			{
				for (int i = 0; i < 8 * 60; i++)
				{
					System.Threading.Thread.Sleep(500);
					if (stringHasBeenMatched)
						break;
				}
				if (stringHasBeenMatched)
				{
					// The command goes without the prefix byte, because the box is still at its
					// boot output rather than at a prompt.
					sendToSmsBoxNoReply(commandArray);
					// Drains whatever is buffered so it does not show up at the start of the next
					// reply.
					int Length = SmsSerialPort.BytesToRead;
					byte[] recvBytes = new byte[Length];
					SmsSerialPort.Read(recvBytes, 0, Length);
					retVal = true;
				}
			}
			return retVal;
		}

		/// <summary>
		/// sendToSmsBox waits a fixed two seconds. A reply holding ':' is taken as the command
		/// prompt, and a carriage return byte is then sent without waiting for its reply.
		/// </summary>
		public bool getIntoBTLECommandMode()
		{
			byte[] commandArray = new byte[] { (byte)'z', (byte)'z', (byte)'z' };
			bool retVal = false;

			setBoxStatus(connst.CS_BTLE_ESTABLISHING_MODEM_CONNECTION);
			using (WaitCursor waitCursor = new WaitCursor())
			{
				retVal = sendToSmsBox(commandArray).Contains(":");
				if (retVal)
				{
					sendToSmsBoxNoReply(new byte[] { 0x0d });
				}
			}
			return retVal;
		}

		/// <summary>
		/// Same handshake as the BTLE path. Only the status shown differs, and the port object is
		/// chosen by ConnType.
		/// </summary>
		public bool getIntoBlueToothCommandMode()
		{
			byte[] commandArray = new byte[] { (byte)'z', (byte)'z', (byte)'z' };
			bool retVal = false;

			setBoxStatus(connst.CS_BT_ESTABLISHING_MODEM_CONNECTION);
			using (WaitCursor waitCursor = new WaitCursor())
			{
				retVal = sendToSmsBox(commandArray).Contains(":");
				if (retVal)
				{
					sendToSmsBoxNoReply(new byte[] { 0x0d });
				}
			}
			return retVal;
		}

		/// <summary>
		/// Shows the first eeprSize bytes of eeprBuf as uppercase hex, 16 per row, with the last
		/// row padded.
		/// </summary>
		public void redisplayEepromContents()
		{
			string displayString = string.Empty;
			displayString = formByteArrayHexDisplay(eeprBuf, eeprSize);
			EEPROM_Content_Display.Text = displayString;
		}

		/// <summary>
		/// Writes the ASCII code of each character at consecutive offsets. "5551234567" at offset n
		/// fills n to n+9. It does not check the length, so the caller must validate first.
		/// </summary>
		public void storeAsciiNumber(int startingOffset, string newNumber)
		{
			foreach (byte n in Encoding.ASCII.GetBytes(newNumber))
				eeprBuf[startingOffset++] = n;
		}

		/// <summary>
		/// Accepts only a string of exactly ten characters for which char.IsDigit is true. Null,
		/// empty, nine digits, or a dash all give false.
		/// </summary>
		public bool isValidPhone(string mystring)
		{
			if (String.IsNullOrEmpty(mystring))
				return false;

			if (mystring.Length != 10)
				return false;

			string s = mystring;
			for (int i = 0; i < s.Length; i++)
			{
				if (!char.IsDigit(s[i]))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Exactly four digit characters, and "0000" is rejected. "0001" passes and "12a4" fails.
		/// </summary>
		public bool isValidPin(string mystring)
		{
			if (String.IsNullOrEmpty(mystring))
				return false;

			if (mystring.Length != 4)
				return false;

			string s = mystring;
			for (int i = 0; i < s.Length; i++)
			{
				if (!char.IsDigit(s[i]))
				{
					return false;
				}
			}

			if (mystring == "0000")
				return false;

			return true;
		}

		/// <summary>
		/// Copies every displayed setting from eeprBuf into the controls and version text. Setting
		/// IsChecked here can raise the controls' own handlers, so callers clear the change flags
		/// afterwards.
		/// </summary>
		private void eepromDataToDisplay()
		{
			uint val;
			byte[] temp10 = new byte[10];
			byte[] temp4 = new byte[4];
			string result;

			// High nibble is major and low nibble is minor. Byte 0x21 gives 2 / 16 = 2 and 2 % 16
			// = 1, shown as "2.1".
			val = eeprBuf[eepr.VERS.IntValue()];
			SmsBoxMajorVersion = val / 16;
			SmsBoxMinorVersion = val % 16;
			result = SmsBoxMajorVersion.ToString() + "." + SmsBoxMinorVersion.ToString();
			VersionDisplay.Text = result;

			if (SmsBoxMajorVersion > 1)
			{
				GrBTTimespans.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				GrBTTimespans.Visibility = System.Windows.Visibility.Hidden;
			}

			AllGR2GC2Fxns.Visibility = System.Windows.Visibility.Visible;
			updateButtonLabel(MatchTypeSelectBtn0);
			updateButtonLabel(MatchTypeSelectBtn1);
			updateButtonLabel(MatchTypeSelectBtn2);
			updateButtonLabel(MatchTypeSelectBtn3);
			updateButtonLabel(MatchTypeSelectBtn4);
			updateButtonLabel(MatchTypeSelectBtn5);
			updateButtonLabel(MatchTypeSelectBtn6);
			updateButtonLabel(MatchTypeSelectBtn7);
			updateButtonLabel(MatchTypeSelectBtn8);
			updateButtonLabel(MatchTypeSelectBtn9);
			updateButtonLabel(MatchTypeSelectBtnA);
			updateButtonLabel(MatchTypeSelectBtnB);
			updateButtonLabel(MatchTypeSelectBtnC);
			updateButtonLabel(MatchTypeSelectBtnD);
			updateButtonLabel(MatchTypeSelectBtnE);
			updateButtonLabel(MatchTypeSelectBtnF);

			// Byte values 0 to 4 select a radio button, and any other value, such as an erased
			// 255, falls back to OncePerHour.
			switch (eeprBuf[eepr.DETREPINT.IntValue()])
			{
				case 4:
					checkedDetectionFreqRadioButton = OncePerHour;
					break;
				case 3:
					checkedDetectionFreqRadioButton = TwicePerHour;
					break;
				case 2:
					checkedDetectionFreqRadioButton = SixPerHour;
					break;
				case 1:
					checkedDetectionFreqRadioButton = TwelvePerHour;
					break;
				case 0:
					checkedDetectionFreqRadioButton = ThirtyPerHour;
					break;
				default:
					checkedDetectionFreqRadioButton = OncePerHour;
					break;
			}
			checkedDetectionFreqRadioButton.IsChecked = true;
			// Values 0 to 2 map to once, twice, or the debug choice. Anything else shows
			// OncePerDay.
			switch (eeprBuf[eepr.HLTHREPINT.IntValue()])
			{
				case 0:	//OncePerDay
					checkedHealthFreqRadioButton = OncePerDay;
					break;
				case 1:	//TwicePerDay
					checkedHealthFreqRadioButton = TwicePerDay;
					break;
				case 2:	//Debug
					checkedHealthFreqRadioButton = FreqDebug;
					break;
				default:
					checkedHealthFreqRadioButton = OncePerDay;
					break;
			}
			checkedHealthFreqRadioButton.IsChecked = true;

			// An erased byte (255) is shown as 'X' so the text box still holds ten characters.
			temp10[0] = eeprBuf[eepr.PRPHD1.IntValue()] != 255 ? eeprBuf[eepr.PRPHD1.IntValue()] : (byte)'X';
			temp10[1] = eeprBuf[eepr.PRPHD2.IntValue()] != 255 ? eeprBuf[eepr.PRPHD2.IntValue()] : (byte)'X';
			temp10[2] = eeprBuf[eepr.PRPHD3.IntValue()] != 255 ? eeprBuf[eepr.PRPHD3.IntValue()] : (byte)'X';
			temp10[3] = eeprBuf[eepr.PRPHD4.IntValue()] != 255 ? eeprBuf[eepr.PRPHD4.IntValue()] : (byte)'X';
			temp10[4] = eeprBuf[eepr.PRPHD5.IntValue()] != 255 ? eeprBuf[eepr.PRPHD5.IntValue()] : (byte)'X';
			temp10[5] = eeprBuf[eepr.PRPHD6.IntValue()] != 255 ? eeprBuf[eepr.PRPHD6.IntValue()] : (byte)'X';
			temp10[6] = eeprBuf[eepr.PRPHD7.IntValue()] != 255 ? eeprBuf[eepr.PRPHD7.IntValue()] : (byte)'X';
			temp10[7] = eeprBuf[eepr.PRPHD8.IntValue()] != 255 ? eeprBuf[eepr.PRPHD8.IntValue()] : (byte)'X';
			temp10[8] = eeprBuf[eepr.PRPHD9.IntValue()] != 255 ? eeprBuf[eepr.PRPHD9.IntValue()] : (byte)'X';
			temp10[9] = eeprBuf[eepr.PRPHD10.IntValue()] != 255 ? eeprBuf[eepr.PRPHD10.IntValue()] : (byte)'X';
			result = Encoding.ASCII.GetString(temp10);
			PrimaryPhone.Text = result;

			temp10[0] = eeprBuf[eepr.SEPHD1.IntValue()] != 255 ? eeprBuf[eepr.SEPHD1.IntValue()] : (byte)'X';
			temp10[1] = eeprBuf[eepr.SEPHD2.IntValue()] != 255 ? eeprBuf[eepr.SEPHD2.IntValue()] : (byte)'X';
			temp10[2] = eeprBuf[eepr.SEPHD3.IntValue()] != 255 ? eeprBuf[eepr.SEPHD3.IntValue()] : (byte)'X';
			temp10[3] = eeprBuf[eepr.SEPHD4.IntValue()] != 255 ? eeprBuf[eepr.SEPHD4.IntValue()] : (byte)'X';
			temp10[4] = eeprBuf[eepr.SEPHD5.IntValue()] != 255 ? eeprBuf[eepr.SEPHD5.IntValue()] : (byte)'X';
			temp10[5] = eeprBuf[eepr.SEPHD6.IntValue()] != 255 ? eeprBuf[eepr.SEPHD6.IntValue()] : (byte)'X';
			temp10[6] = eeprBuf[eepr.SEPHD7.IntValue()] != 255 ? eeprBuf[eepr.SEPHD7.IntValue()] : (byte)'X';
			temp10[7] = eeprBuf[eepr.SEPHD8.IntValue()] != 255 ? eeprBuf[eepr.SEPHD8.IntValue()] : (byte)'X';
			temp10[8] = eeprBuf[eepr.SEPHD9.IntValue()] != 255 ? eeprBuf[eepr.SEPHD9.IntValue()] : (byte)'X';
			temp10[9] = eeprBuf[eepr.SEPHD10.IntValue()] != 255 ? eeprBuf[eepr.SEPHD10.IntValue()] : (byte)'X';
			result = Encoding.ASCII.GetString(temp10);
			SecondaryPhone.Text = result;

			// Only the value 1 checks these boxes. 0, 255 or any other byte leaves them unchecked.
			SecondaryPhoneEnabled.IsChecked = (eeprBuf[eepr.SECONDARY.IntValue()] == 1) ? true : false;

			TagMatchEnabled.IsChecked = (eeprBuf[eepr.USETMATCH.IntValue()] == 1) ? true : false;

			DupMatchEnabled.IsChecked = (eeprBuf[eepr.USEDMATCH.IntValue()] == 1) ? true : false;

			PromiscuousModeEnabled.IsChecked = (eeprBuf[eepr.ALLTAGS.IntValue()] == 1) ? true : false;

			ReportFormatSelect.IsChecked = (eeprBuf[eepr.ALLRAWLOGS.IntValue()] == 1) ? true : false;

			TwoGFallback.IsChecked = (eeprBuf[eepr.MDM_2G_FBK.IntValue()] == 1) ? true : false;

			// These bytes are shown as plain decimal numbers, the same values the range dialogs
			// write back.
			Longpress.Text = eeprBuf[eepr.PBLPRTHR.IntValue()].ToString();
			BTConn.Text = eeprBuf[eepr.BT_WAIT_CON.IntValue()].ToString();
			BTDiscon.Text = eeprBuf[eepr.BT_WAIT_DIS.IntValue()].ToString();
		}

		/// <summary>
		/// Allocates fresh buffers, then reads the main image with "W" and the tag image with "V",
		/// each tried up to three times. Baselines and Vx are replaced only on success, and the
		/// result is true only when both reads decode.
		/// </summary>
		public bool fetchEEPROMData()
		{
			string result;
			bool okEepr = false;
			bool okVeepr = false;

			eeprBuf = new byte[eeprMaxSize];
			veeprBuf = new byte[veeprMaxSize];

			/* We need to wait a second for BTLE. */
			System.Threading.Thread.Sleep(1500);
			if (ConnType == connty.CT_BTLE)
				SmsBtlePort.DiscardInBuffer();
			else
				SmsSerialPort.DiscardInBuffer();	/* Make sure that there aren't any silly boot up messages. */

			for (int t = 0; t < 3; t++)
			{
				// Each attempt sends the prefix byte (waiting up to two seconds), then the letter,
				// then waits another two seconds before reading.
				result = sendToSmsBox("W", true);
				okEepr = decodeEEPROMImage(result, ref eeprBuf, ref eeprSize);

				if (okEepr == true)
					break;
			}
			if (okEepr)
			{
				eeprBufBaseline = (byte[])eeprBuf.Clone();
			}

			// The display is filled even when the read failed, from whatever bytes the partial
			// decode wrote.
			eepromDataToDisplay();
			redisplayEepromContents();

			for (int t = 0; t < 3; t++)
			{
				result = sendToSmsBox("V", true);
				okVeepr = decodeEEPROMImage(result, ref veeprBuf, ref veeprSize);

				if (okVeepr == true)
					break;
			}
			if (okVeepr)
			{
				veeprBufBaseline = (byte[])veeprBuf.Clone();
				Vx = new VeepromAccess(veeprBuf);
			}
			return okEepr & okVeepr;
		}

		public void cloneEEPROMData()
		{
			//nothing to do
		}

		/* Process all the recently updated configurable items */
		public void detectionReportIntervalUpdate()
		{
			// Sends the letter and then the value as one ASCII digit, so value 3 goes as "D3".
			sendToSmsBoxNoReply(new byte[] { (byte)'D', (byte)(eeprBuf[eepr.DETREPINT.IntValue()] + (byte)'0') }, true);
			detectionReportIntervalChanged = false;
		}

		public void healthReportIntervalUpdate()
		{
			sendToSmsBoxNoReply(new byte[] { (byte)'H', (byte)(eeprBuf[eepr.HLTHREPINT.IntValue()] + (byte)'0') }, true);
			healthReportIntervalChanged = false;
		}

		public void secondaryPhoneEnableUpdate()
		{
			sendToSmsBoxNoReply(new byte[] { (byte)'R', (byte)(eeprBuf[eepr.SECONDARY.IntValue()] + (byte)'0') }, true);
			secondaryPhoneEnableChanged = false;
		}

		public void tagMatchEnableUpdate()
		{
			// The byte is formatted in decimal after the letter, so an enabled setting goes as
			// "F1".
			string zzz = string.Format("F{0}", eeprBuf[eepr.USETMATCH.IntValue()]);
			sendToSmsBoxNoReply(zzz, true);
			tagMatchEnableChanged = false;
		}

		public void dupMatchEnableUpdate()
		{
			string zzz = string.Format("Y{0}", eeprBuf[eepr.USEDMATCH.IntValue()]);
			sendToSmsBoxNoReply(zzz, true);
			dupMatchEnableChanged = false;
		}

		public void promiscuousModeEnableUpdate()
		{
			string zzz = string.Format("Z{0}", eeprBuf[eepr.ALLTAGS.IntValue()]);
			sendToSmsBoxNoReply(zzz, true);
			promiscuousModeEnableChanged = false;
		}

		public void tagMatchControlUpdate()
		{
			for (int i = 0; i < 16; i++)
			{
				if (TypeMatchChanged[i])
				{
					// Type is one hex digit and the match byte is decimal. Type 10 with match 2
					// sends "MA2".
					string cmdstr = string.Format("M{0}{1}", HexDigitStrs[i], eeprBuf[eepr.MATCH_T0.IntValue() + i]);
					sendToSmsBoxNoReply(cmdstr, true);
					TypeMatchChanged[i] = false;
				}
			}
			tagMatchControlChanged = false;
		}

		public void longpressThresholdUpdate()
		{
			// Sends the text box contents, which setLongPressThresh keeps equal to the stored
			// byte. A value of 4 goes as "I4".
			string cmdstr = "I" + Longpress.Text;
			byte[] lp = Encoding.ASCII.GetBytes(cmdstr);
			sendToSmsBoxNoReply(cmdstr, true);
			longpressIntervalChanged = false;
		}

		public void btConnectionWaitUpdate()
		{
			string cmdstr = "J" + BTConn.Text;
			byte[] lp = Encoding.ASCII.GetBytes(cmdstr);
			sendToSmsBoxNoReply(cmdstr, true);
			bluetoothConnectIntervalChanged = false;
		}

		public void btInactivityWaitUpdate()
		{
			string cmdstr = "K" + BTDiscon.Text;
			sendToSmsBoxNoReply(cmdstr, true);
			bluetoothInactivityIntervalChanged = false;
		}

		/// <summary>
		/// Only a byte of 1 sends "U1", and any other value sends "U0". twoGcommsUpdate follows the
		/// same rule with "j".
		/// </summary>
		public void reportFormatUpdate()
		{
			string zzz;
			if (eeprBuf[eepr.ALLRAWLOGS.IntValue()] == 1)
				zzz = "U1";
			else
				zzz = "U0";

			sendToSmsBoxNoReply(zzz, true);
			rawDataReportChanged = false;
		}

		public void twoGcommsUpdate()
		{
			string zzz;
			if (eeprBuf[eepr.MDM_2G_FBK.IntValue()] == 1)
				zzz = "j1";
			else
				zzz = "j0";

			sendToSmsBoxNoReply(zzz, true);
			comm2GfallbackChanged = false;
		}

		/// <summary>
		/// Rebuilds the ten characters from eeprBuf, turning erased bytes into 'X', and sends them
		/// after 'S', for example "S5551234567". primaryPhoneUpdate does the same with 'P'.
		/// </summary>
		public void secondaryPhoneUpdate()
		{
			byte[] temp10 = new byte[10];
			temp10[0] = eeprBuf[eepr.SEPHD1.IntValue()] != 255 ? eeprBuf[eepr.SEPHD1.IntValue()] : (byte)'X';
			temp10[1] = eeprBuf[eepr.SEPHD2.IntValue()] != 255 ? eeprBuf[eepr.SEPHD2.IntValue()] : (byte)'X';
			temp10[2] = eeprBuf[eepr.SEPHD3.IntValue()] != 255 ? eeprBuf[eepr.SEPHD3.IntValue()] : (byte)'X';
			temp10[3] = eeprBuf[eepr.SEPHD4.IntValue()] != 255 ? eeprBuf[eepr.SEPHD4.IntValue()] : (byte)'X';
			temp10[4] = eeprBuf[eepr.SEPHD5.IntValue()] != 255 ? eeprBuf[eepr.SEPHD5.IntValue()] : (byte)'X';
			temp10[5] = eeprBuf[eepr.SEPHD6.IntValue()] != 255 ? eeprBuf[eepr.SEPHD6.IntValue()] : (byte)'X';
			temp10[6] = eeprBuf[eepr.SEPHD7.IntValue()] != 255 ? eeprBuf[eepr.SEPHD7.IntValue()] : (byte)'X';
			temp10[7] = eeprBuf[eepr.SEPHD8.IntValue()] != 255 ? eeprBuf[eepr.SEPHD8.IntValue()] : (byte)'X';
			temp10[8] = eeprBuf[eepr.SEPHD9.IntValue()] != 255 ? eeprBuf[eepr.SEPHD9.IntValue()] : (byte)'X';
			temp10[9] = eeprBuf[eepr.SEPHD10.IntValue()] != 255 ? eeprBuf[eepr.SEPHD10.IntValue()] : (byte)'X';
			string cmdstr = 'S' + Encoding.ASCII.GetString(temp10);
			sendToSmsBoxNoReply(cmdstr, true);
			secondaryPhoneChanged = false;
		}

		public void primaryPhoneUpdate()
		{
			byte[] temp10 = new byte[10];
			temp10[0] = eeprBuf[eepr.PRPHD1.IntValue()] != 255 ? eeprBuf[eepr.PRPHD1.IntValue()] : (byte)'X';
			temp10[1] = eeprBuf[eepr.PRPHD2.IntValue()] != 255 ? eeprBuf[eepr.PRPHD2.IntValue()] : (byte)'X';
			temp10[2] = eeprBuf[eepr.PRPHD3.IntValue()] != 255 ? eeprBuf[eepr.PRPHD3.IntValue()] : (byte)'X';
			temp10[3] = eeprBuf[eepr.PRPHD4.IntValue()] != 255 ? eeprBuf[eepr.PRPHD4.IntValue()] : (byte)'X';
			temp10[4] = eeprBuf[eepr.PRPHD5.IntValue()] != 255 ? eeprBuf[eepr.PRPHD5.IntValue()] : (byte)'X';
			temp10[5] = eeprBuf[eepr.PRPHD6.IntValue()] != 255 ? eeprBuf[eepr.PRPHD6.IntValue()] : (byte)'X';
			temp10[6] = eeprBuf[eepr.PRPHD7.IntValue()] != 255 ? eeprBuf[eepr.PRPHD7.IntValue()] : (byte)'X';
			temp10[7] = eeprBuf[eepr.PRPHD8.IntValue()] != 255 ? eeprBuf[eepr.PRPHD8.IntValue()] : (byte)'X';
			temp10[8] = eeprBuf[eepr.PRPHD9.IntValue()] != 255 ? eeprBuf[eepr.PRPHD9.IntValue()] : (byte)'X';
			temp10[9] = eeprBuf[eepr.PRPHD10.IntValue()] != 255 ? eeprBuf[eepr.PRPHD10.IntValue()] : (byte)'X';
			string cmdstr = 'P' + Encoding.ASCII.GetString(temp10);
			sendToSmsBoxNoReply(cmdstr, true);
			primaryPhoneChanged = false;
		}

		/// <summary>
		/// Clears all flags, including the sixteen per-type flags. This is needed after any read,
		/// because filling the controls can raise them.
		/// </summary>
		public void resetAllChangeIndicators()
		{
			detectionReportIntervalChanged = false;
			healthReportIntervalChanged = false;
			secondaryPhoneEnableChanged = false;
			secondaryPhoneChanged = false;
			primaryPhoneChanged = false;
			rawDataReportChanged = false;
			comm2GfallbackChanged = false;
			fgnAccessChanged = false;
			fgnAccessEnableChanged = false;
			longpressIntervalChanged = false;
			bluetoothConnectIntervalChanged = false;
			bluetoothInactivityIntervalChanged = false;

			tagMatchEnableChanged = false;
			dupMatchEnableChanged = false;
			promiscuousModeEnableChanged = false;
			tagMatchControlChanged = false;
			tagMatchFileChanged = false;
			for (int i = 0; i < 16; i++)
			{
				TypeMatchChanged[i] = false;
			}
		}

		/// <summary>
		/// Stores the new state in the bound object, then sets which controls are usable. An
		/// unlisted value puts the previous state back and changes no control.
		/// </summary>
		public void setBoxStatus(connst newstat)
		{
			connst oldstat = boundItems.BoxStatus;
			boundItems.BoxStatus = newstat;
			switch (newstat)
			{
				// The net result is that the config groups, Update, time set, port choice and
				// Connect are disabled, the phone fields are enabled, and only the type chooser is
				// active.
				case connst.CS_UNCONNECTED:
					enableConfigInputs();
					enablePrimaryPhone();
					enableSecondaryPhone();
					enableSecondaryPhoneEnabled();
					disableBoxUpdate();
					disableTimeSet();
					disableConfigInputs();
					disableChooseSerialPort();
					disableConnect();
					enableChooseConnType();
					break;
				case connst.CS_TYPE_SELECTED:
					disableBoxUpdate();
					disableTimeSet();
					disableConfigInputs();
					disableChooseConnType();
					disableConnect();
					enableChooseSerialPort();
					break;
				case connst.CS_PORT_SELECTED:
					disableBoxUpdate();
					disableTimeSet();
					disableConfigInputs();
					disableChooseSerialPort();
					enableConnect();
					break;
				// Update stays disabled here; it is enabled only when a handler records an edit.
				case connst.CS_MODEM_DEVICE_CONNECTED:
					disableChooseSerialPort();
					disableChooseConnType();
					disableConnect();
					disableBoxUpdate();
					enableTimeSet();
					enableConfigInputs();
					break;
				case connst.CS_RECONNECTING:
					disableBoxUpdate();
					disableTimeSet();
					disableConfigInputs();
					disableChooseSerialPort();
					disableChooseConnType();
					disableConnect();
					break;
				case connst.CS_UNRECOVERABLE_ERROR:
					disableBoxUpdate();
					disableTimeSet();
					disableConfigInputs();
					disableChooseSerialPort();
					disableChooseConnType();
					disableConnect();
					break;
				// The three establishing states only disable Update and leave every other control
				// as it was.
				case connst.CS_L_ESTABLISHING_MODEM_CONNECTION:
					disableBoxUpdate();
					break;
				case connst.CS_BT_ESTABLISHING_MODEM_CONNECTION:
					disableBoxUpdate();
					break;
				case connst.CS_BTLE_ESTABLISHING_MODEM_CONNECTION:
					disableBoxUpdate();
					break;
				default:
					boundItems.BoxStatus = oldstat;
					break;
			}
		}

		public void enableConfigInputs()
		{
			AllGR1GC0Fxns.IsEnabled = true;
			AllGR1GC1Fxns.IsEnabled = true;
			AllGR1GC2Fxns.IsEnabled = true;
			AllGR1GC3Fxns.IsEnabled = true;
			AllGR2GC2Fxns.IsEnabled = true;
			AllGR2GC3Fxns.IsEnabled = true;
		}

		public void disableConfigInputs()
		{
			AllGR1GC0Fxns.IsEnabled = false;
			AllGR1GC1Fxns.IsEnabled = false;
			AllGR1GC2Fxns.IsEnabled = false;
			AllGR1GC3Fxns.IsEnabled = false;
			AllGR2GC2Fxns.IsEnabled = false;
			AllGR2GC3Fxns.IsEnabled = false;
			// Also hides the Bluetooth timespan group. eepromDataToDisplay and grossUnhide show it
			// again only when the major version is above 1.
			GrBTTimespans.Visibility = System.Windows.Visibility.Hidden;
		}

		public void enableBoxUpdate()
		{
			BoxUpdate.IsEnabled = true;
		}

		public void enableTimeSet()
		{
			TimeSet.IsEnabled = true;
		}

		public void enableChooseSerialPort()
		{
			ChooseSerialPort.IsEnabled = true;
		}

		public void enableChooseConnType()
		{
			ChooseConnType.IsEnabled = true;
		}

		public void enableConnect()
		{
			SmsBoxConnect.IsEnabled = true;
		}

		public void disableBoxUpdate()
		{
			BoxUpdate.IsEnabled = false;
		}

		public void disableTimeSet()
		{
			TimeSet.IsEnabled = false;
		}

		public void disableChooseSerialPort()
		{
			ChooseSerialPort.IsEnabled = false;
		}

		public void disableChooseConnType()
		{
			ChooseConnType.IsEnabled = false;
		}

		public void disableConnect()
		{
			SmsBoxConnect.IsEnabled = false;
		}

		public void enableSecondaryPhoneEnabled()
		{
			SecondaryPhoneEnabled.IsEnabled = true;
		}

		public void enablePrimaryPhone()
		{
			PrimaryPhone.IsEnabled = true;
		}

		public void enableSecondaryPhone()
		{
			SecondaryPhone.IsEnabled = true;
		}

		public void enableReportFormatSelect()
		{
			ReportFormatSelect.IsEnabled = true;
		}

		public void disableReportFormatSelect()
		{
			ReportFormatSelect.IsEnabled = false;
		}

		/// <summary>
		/// Pre-connection layout: only the connection panels (AllGR0GC1Fxns and AllGR2GC0Fxns) stay
		/// visible.
		/// </summary>
		public void grossHide()
		{
			AllGR0GC1Fxns.Visibility = System.Windows.Visibility.Visible;
			GrVersion.Visibility = System.Windows.Visibility.Hidden;
			AllGR0GC3Fxns.Visibility = Visibility.Hidden;
			AllGR1GC0Fxns.Visibility = Visibility.Hidden;
			AllGR1GC1Fxns.Visibility = Visibility.Hidden;
			AllGR1GC2Fxns.Visibility = Visibility.Hidden;
			AllGR1GC3Fxns.Visibility = Visibility.Hidden;
			AllGR2GC0Fxns.Visibility = Visibility.Visible;
			AllGR2GC2Fxns.Visibility = Visibility.Hidden;
			AllGR2GC3Fxns.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Post-read layout that depends on the version. Major above 1 shows the 2G fallback and
		/// Bluetooth timespans, and major exactly 1 disables SomeGR2GC2Fxns.
		/// </summary>
		public void grossUnhide()
		{
			AllGR0GC1Fxns.Visibility = System.Windows.Visibility.Visible;
			if (IsVersionSet)
				GrVersion.Visibility = System.Windows.Visibility.Visible;
			else
				GrVersion.Visibility = System.Windows.Visibility.Hidden;
			AllGR0GC3Fxns.Visibility = Visibility.Visible;
			AllGR1GC0Fxns.Visibility = Visibility.Visible;
			AllGR1GC1Fxns.Visibility = Visibility.Visible;
			AllGR1GC2Fxns.Visibility = Visibility.Visible;
			AllGR1GC3Fxns.Visibility = Visibility.Visible;

			if (IsVersionSet && SmsBoxMajorVersion > 1)
				Gr2GFallback.Visibility = System.Windows.Visibility.Visible;
			else
				Gr2GFallback.Visibility = System.Windows.Visibility.Hidden;

			AllGR2GC0Fxns.Visibility = Visibility.Visible;
			AllGR2GC2Fxns.Visibility = Visibility.Visible;
			if (IsVersionSet && SmsBoxMajorVersion == 1)
				SomeGR2GC2Fxns.IsEnabled = false;
			else
				SomeGR2GC2Fxns.IsEnabled = true;
			AllGR2GC3Fxns.Visibility = Visibility.Visible;

			if (IsVersionSet && SmsBoxMajorVersion > 1)
			{
				GrBTTimespans.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				GrBTTimespans.Visibility = System.Windows.Visibility.Hidden;
			}
		}

		/// <summary>
		/// Expects lines of the form "offset: b b b" in hex. The line "10: 01 02" writes
		/// buf[0x10]=1 and buf[0x11]=2 and adds 2 to the count. Any line that does not parse,
		/// including a text prompt line, or that writes past the buffer, sets the result false, but
		/// the other lines are still decoded. An empty reply gives true with a count of 0.
		/// </summary>
		public bool decodeEEPROMImage(string encdString, ref byte[] buf, ref uint len)
		{
			bool retval = true;

			char[] linesep = new char[] { '\r', '\n' };
			char[] elemsep = new char[] { ' ', ':' };

			uint elen = 0;
			// Splitting on both CR and LF with empty entries removed handles "\r\n" endings
			// without producing blank lines.
			foreach (string line in encdString.Split(linesep, StringSplitOptions.RemoveEmptyEntries))
			{
				// Splitting on space and colon together makes "10:" and "10 :" both yield "10" as
				// the first token.
				string[] elems = line.Split(elemsep, StringSplitOptions.RemoveEmptyEntries);

				if (elems.Length >= 1)
				{
					try
					{
						uint offset = Convert.ToUInt32(elems[0], 16);
						for (uint i = 1; i < elems.Length; i++)
						{
							buf[offset + i - 1] = Convert.ToByte(elems[i], 16);
							elen++;
						}
					}
					catch
					{
						retval = false;
					}
				}
			}
			// len is the number of bytes written, not the highest offset plus one.
			len = elen;
			return retval;
		}

		/// <summary>
		/// Lookup tables for command building and labels. TagMatchPrefInd is indexed by the match
		/// byte, from 0 to 2.
		/// </summary>
		public static char[] HexDigitChars = new char[16] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F', };
		public static string[] HexDigitStrs = new string[16] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "A", "B", "C", "D", "E", "F" };
		public static string[] TagMatchPrefInd = new string[] { "-", "+", "*" };

		/// <summary>
		/// The button Tag is the type number 0 to 15. The match byte indexes TagMatchPrefInd, which
		/// has only three entries: 0 is "-", 1 is "+", 2 is "*". Any other byte, such as an erased
		/// 255, is shown as "X".
		/// </summary>
		public void updateButtonLabel(Button btn)
		{
			uint v = Convert.ToUInt32((btn as Button).Tag.ToString());
			byte match = eeprBuf[eepr.MATCH_T0.IntValue() + v];
			// Match 1 on type 10 gives "Type A (+)".
			string pref = match < TagMatchPrefInd.Length ? TagMatchPrefInd[match] : "X";
			btn.Content = string.Format("Type {0:X1} ({1})", v, pref);
		}

		public static void updateMatchControl(string typeNumberString, string matchControlString)
		{
		}

		/// <summary>
		/// BTLE opens at 115200 baud and the serial path at 38400, both 8 data bits, no parity, one
		/// stop bit and no handshake. Any exception while setting up or opening returns false.
		/// </summary>
		public bool OpenSmsCommPort(string portname)
		{
			bool retVal = false;
			try
			{
				if (ConnType == connty.CT_BTLE)
				{
					SmsBtlePort.PortName = portname;
					SmsBtlePort.BaudRate = 115200;
					SmsBtlePort.Parity = Parity.None;
					SmsBtlePort.DataBits = 8;
					SmsBtlePort.StopBits = StopBits.One;
					SmsBtlePort.Handshake = Handshake.None;
					SmsBtlePort.Open();
				}
				else
				{
					SmsSerialPort.PortName = portname;
					SmsSerialPort.BaudRate = 38400;
					SmsSerialPort.Parity = Parity.None;
					SmsSerialPort.DataBits = 8;
					SmsSerialPort.StopBits = StopBits.One;
					SmsSerialPort.Handshake = Handshake.None;
					SmsSerialPort.Open();
				}
				// Only the direct cable path watches for the boot banner, so only that path
				// attaches the matcher and resets its position.
				if (ConnType == connty.CT_LEGACY)
				{
					SmsSerialPort.DataReceived += new SerialDataReceivedEventHandler(DataReceivedHandler);
					zzzMatchingIndex = 0;
				}
				retVal = true;
			}
			catch
			{
			}
			return retVal;
		}

		public static void DisplayCallTree(int depth = 1)
		{
			if (depth < 1)
				return;

			StackTrace st = new StackTrace(true);
			int f = st.FrameCount;
			if (depth > f - 2)
				depth = f - 2;
			if (depth < 1)
				return;

			string spaces = "   ";
			for (int i = 2; i < depth + 2; i++)
			{
				string filename = st.GetFrame(i).GetFileName();
				if (filename != null)
				{
					string[] fileparts = filename.Split('\\');
					int fc = fileparts.Count();
					if (fc > 1)
					{
						string _path = fileparts[fc - 2];
						string _file = fileparts[fc - 1];
					}
					else
					{
						string _file = fileparts[fc - 1];
					}
				}
				if (st.GetFrame(i).GetFileLineNumber() < 1)
					break;

				spaces += "   ";
			}
		}

		/// <summary>
		/// Sends one command per raised flag in a fixed order, with the tag memory bytes before the
		/// timing and phone commands. It then commits and rereads the box so the display and
		/// baselines come from the device again.
		/// </summary>
		private void updateBoxConfiguration(object sender, RoutedEventArgs e)
		{
			if (!connectedToSmsBox)
			{
				MessageBox.Show("Cannot update, not connected to SMS Modem Device.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}

			if (!detectionReportIntervalChanged && !healthReportIntervalChanged && !secondaryPhoneEnableChanged
				&& !rawDataReportChanged && !comm2GfallbackChanged && !fgnAccessChanged && !fgnAccessEnableChanged
				&& !tagMatchEnableChanged && !dupMatchEnableChanged && !promiscuousModeEnableChanged
				&& !tagMatchControlChanged && !tagMatchFileChanged && !longpressIntervalChanged
				&& !bluetoothConnectIntervalChanged && !bluetoothInactivityIntervalChanged
				&& !secondaryPhoneChanged && !primaryPhoneChanged)
			{
				MessageBox.Show("Nothing to update, no changes were made.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}

			if (detectionReportIntervalChanged)
				detectionReportIntervalUpdate();
			if (healthReportIntervalChanged)
				healthReportIntervalUpdate();
			if (tagMatchEnableChanged)
				tagMatchEnableUpdate();
			if (dupMatchEnableChanged)
				dupMatchEnableUpdate();
			if (promiscuousModeEnableChanged)
				promiscuousModeEnableUpdate();
			if (tagMatchControlChanged)
				tagMatchControlUpdate();
			if (tagMatchFileChanged)
				updateVeepromInSmsBox();
			if (longpressIntervalChanged)
				longpressThresholdUpdate();
			if (bluetoothConnectIntervalChanged)
				btConnectionWaitUpdate();
			if (bluetoothInactivityIntervalChanged)
				btInactivityWaitUpdate();
			if (secondaryPhoneEnableChanged)
				secondaryPhoneEnableUpdate();
			if (secondaryPhoneChanged)
				secondaryPhoneUpdate();
			if (primaryPhoneChanged)
				primaryPhoneUpdate();
			if (rawDataReportChanged)
				reportFormatUpdate();
			if (comm2GfallbackChanged)
				twoGcommsUpdate();

			// For major version 0 the box is sent "p" and MyLegacyRestart waits for it to reboot.
			// The matcher is attached first because it detaches itself after a match.
			if (SmsBoxMajorVersion == 0)
			{
				zzzMatchingIndex = 0;
				try
				{
					SmsSerialPort.DataReceived += new SerialDataReceivedEventHandler(DataReceivedHandler);
				}
				catch
				{
				}
				sendToSmsBoxNoReply(new byte[] { (byte)'p' }, true);
				MyLegacyRestart();
				return;
			}

			// Any other version commits with "u". Only a reply holding one of the two success
			// texts triggers a reread; otherwise the display keeps the edited values with all
			// flags already cleared by the update methods.
			string reply = sendToSmsBox(new byte[] { (byte)'u' }, true);
			if (reply.Contains(UpdateSuccess1) || reply.Contains(UpdateSuccess2))
			{
				MyRestart();
			}
		}

		/// <summary>
		/// The dialog's answer is appended to "t" and sent with the prefix byte. Cancelling sends
		/// nothing.
		/// </summary>
		private void updateBoxDateTime(object sender, RoutedEventArgs e)
		{
			if (!connectedToSmsBox)
			{
				MessageBox.Show("Cannot set time and date, not connected to SMS Modem Device.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			TimeDialog timeDialog = new TimeDialog(this);
			if (timeDialog.ShowDialog() == true)
			{
				sendToSmsBoxNoReply("t" + timeDialog.Answer, true);
			}
		}

		/// <summary>
		/// The dialog is prefilled from the clicked text box. A valid answer goes to both the box
		/// and eeprBuf and raises the flag. An invalid answer only warns and leaves both unchanged.
		/// </summary>
		private void setPrimaryPhone(object sender, RoutedEventArgs e)
		{
			PhoneDialog phoneDialog = new PhoneDialog(this);
			phoneDialog.Title = "Primary Number";
			phoneDialog.phoneDialogLblQuestion.Content = "Enter 10-digit number.\r\nNo spaces or non-numeric characters";
			phoneDialog.phoneDialogTxtAnswer.Text = (sender as TextBox).Text;
			if (phoneDialog.ShowDialog() == true)
			{
				if (isValidPhone(phoneDialog.Answer))
				{
					((TextBox)sender).Text = phoneDialog.Answer;
					storeAsciiNumber(eepr.PRPHD1.IntValue(), phoneDialog.Answer);
					primaryPhoneChanged = true;
					enableBoxUpdate();
					redisplayEepromContents();
					return;
				}
				MessageBox.Show("Invalid Entry -->" + phoneDialog.Answer + "<--", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}

		private void setSecondaryPhone(object sender, RoutedEventArgs e)
		{
			PhoneDialog phoneDialog = new PhoneDialog(this);
			phoneDialog.Title = "Secondary Number";
			phoneDialog.phoneDialogLblQuestion.Content = "Enter 10-digit number.\r\nNo spaces or non-numeric characters";
			phoneDialog.phoneDialogTxtAnswer.Text = (sender as TextBox).Text;
			if (phoneDialog.ShowDialog() == true)
			{
				if (isValidPhone(phoneDialog.Answer))
				{
					((TextBox)sender).Text = phoneDialog.Answer;
					storeAsciiNumber(eepr.SEPHD1.IntValue(), phoneDialog.Answer);
					secondaryPhoneChanged = true;
					enableBoxUpdate();
					redisplayEepromContents();
					return;
				}
				MessageBox.Show("Invalid Entry -->" + phoneDialog.Answer + "<--", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}

		private void secPhoneEnable(object sender, RoutedEventArgs e)
		{
			if ((sender as CheckBox).IsChecked.Value)
				eeprBuf[eepr.SECONDARY.IntValue()] = 1;
			else
				eeprBuf[eepr.SECONDARY.IntValue()] = 0;
			secondaryPhoneEnableChanged = true;
			enableBoxUpdate();
			redisplayEepromContents();
		}

		/// <summary>
		/// The radio button's Tag text is parsed as a byte and stored directly. eepromDataToDisplay
		/// later maps that byte back to a button.
		/// </summary>
		private void detRepFreqSet(object sender, RoutedEventArgs e)
		{
			checkedDetectionFreqRadioButton = (RadioButton)sender;
			eeprBuf[eepr.DETREPINT.IntValue()] = Convert.ToByte((sender as RadioButton).Tag.ToString());
			detectionReportIntervalChanged = true;
			enableBoxUpdate();
			redisplayEepromContents();
		}

		private void healthRepFreqSet(object sender, RoutedEventArgs e)
		{
			checkedHealthFreqRadioButton = (RadioButton)sender;
			eeprBuf[eepr.HLTHREPINT.IntValue()] = Convert.ToByte((sender as RadioButton).Tag.ToString());
			healthReportIntervalChanged = true;
			enableBoxUpdate();
			redisplayEepromContents();
		}

		/// <summary>
		/// On version 1 this setting also drives the type 9 match byte: checked writes 2 and
		/// unchecked writes 1. Type 9 is flagged so tagMatchControlUpdate sends "M92" or "M91".
		/// </summary>
		private void tagMatchEnable(object sender, RoutedEventArgs e)
		{
			if ((sender as CheckBox).IsChecked.Value)
			{
				eeprBuf[eepr.USETMATCH.IntValue()] = 1;
				if (SmsBoxMajorVersion == 1)
				{
					eeprBuf[eepr.MATCH_T9.IntValue()] = 2;
					tagMatchControlChanged = true;
					TypeMatchChanged[9] = true;
					updateButtonLabel(MatchTypeSelectBtn9);
				}
			}
			else
			{
				eeprBuf[eepr.USETMATCH.IntValue()] = 0;
				if (SmsBoxMajorVersion == 1)
				{
					eeprBuf[eepr.MATCH_T9.IntValue()] = 1;
					tagMatchControlChanged = true;
					TypeMatchChanged[9] = true;
					updateButtonLabel(MatchTypeSelectBtn9);
				}
			}
			tagMatchEnableChanged = true;
			enableBoxUpdate();
			redisplayEepromContents();
		}

		private void dupMatchEnable(object sender, RoutedEventArgs e)
		{
			if ((sender as CheckBox).IsChecked.Value)
				eeprBuf[eepr.USEDMATCH.IntValue()] = 1;
			else
				eeprBuf[eepr.USEDMATCH.IntValue()] = 0;
			dupMatchEnableChanged = true;
			enableBoxUpdate();
			redisplayEepromContents();
		}

		private void promiscuousModeMatchEnable(object sender, RoutedEventArgs e)
		{
			if ((sender as CheckBox).IsChecked.Value)
				eeprBuf[eepr.ALLTAGS.IntValue()] = 1;
			else
				eeprBuf[eepr.ALLTAGS.IntValue()] = 0;
			promiscuousModeEnableChanged = true;
			enableBoxUpdate();
			redisplayEepromContents();
		}

		private void btnMatchTypeSelect(object sender, RoutedEventArgs e)
		{
			// Tag 12 maps to "C". The current match byte goes to the dialog in hex, so an erased
			// 255 goes as "FF".
			uint typeNumber = Convert.ToUInt32((sender as Button).Tag.ToString());
			string typeString = HexDigitStrs[typeNumber];
			string question = string.Format("Choose Type {0} Match Control", typeString);
			uint currentMatch = eeprBuf[eepr.MATCH_T0.IntValue() + typeNumber];
			string currentMatchString = string.Format("{0:X}", currentMatch);
			TagMatchDialog tagMatchDialog = new TagMatchDialog(this, question, currentMatchString);
			if (tagMatchDialog.ShowDialog() == true)
			{
				// The answer is parsed as a decimal byte. An answer that is not a number from 0 to
				// 255 throws here.
				eeprBuf[eepr.MATCH_T0.IntValue() + typeNumber] = Convert.ToByte(tagMatchDialog.Answer);
				tagMatchControlChanged = true;
				TypeMatchChanged[typeNumber] = true;
				enableBoxUpdate();
				redisplayEepromContents();
				updateButtonLabel((Button)sender);
			}
		}

		/// <summary>
		/// Accepts 2 to 6 seconds inclusive. "7" gets the out-of-range warning, "abc" gets the
		/// invalid warning, and neither changes eeprBuf.
		/// </summary>
		private void setLongPressThresh(object sender, RoutedEventArgs e)
		{
			int seconds = 0;
			LpDialog lpDialog = new LpDialog(this);
			lpDialog.Title = "Long Press Threshold Seconds";
			lpDialog.lpDialogLblQuestion.Content = "Enter number of seconds to denote a long press.\r\nAllowable range is 2 to 6.";
			lpDialog.lpDialogTxtAnswer.Text = (sender as TextBox).Text;
			if (lpDialog.ShowDialog() == true)
			{
				if (int.TryParse(lpDialog.Answer, out seconds))
				{
					if (seconds > 1 && seconds < 7)
					{
						eeprBuf[eepr.PBLPRTHR.IntValue()] = Convert.ToByte(seconds);
						((TextBox)sender).Text = lpDialog.Answer;
						longpressIntervalChanged = true;
						enableBoxUpdate();
						redisplayEepromContents();
						return;
					}
					MessageBox.Show("Entry Out of Range -->" + lpDialog.Answer + "<--", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}
				MessageBox.Show("Invalid Entry -->" + lpDialog.Answer + "<--", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}

		/// <summary>
		/// Accepts 10 to 60 minutes inclusive, stored as one byte. setBtDisconInterval uses the
		/// same range for the inactivity byte.
		/// </summary>
		private void setBtConnInterval(object sender, RoutedEventArgs e)
		{
			int minutes = 0;
			WtConnDialog wtConnDialog = new WtConnDialog(this);
			wtConnDialog.Title = "Bluetooth Connection Wait Minutes";
			wtConnDialog.wtConnDialogLblQuestion.Content = "Enter number of minutes to wait for BT connection after initiation.\r\nAllowable range is 10 to 60.";
			wtConnDialog.wtConnDialogTxtAnswer.Text = (sender as TextBox).Text;
			if (wtConnDialog.ShowDialog() == true)
			{
				if (int.TryParse(wtConnDialog.Answer, out minutes))
				{
					if (minutes > 9 && minutes < 61)
					{
						eeprBuf[eepr.BT_WAIT_CON.IntValue()] = Convert.ToByte(minutes);
						((TextBox)sender).Text = wtConnDialog.Answer;
						bluetoothConnectIntervalChanged = true;
						enableBoxUpdate();
						redisplayEepromContents();
						return;
					}
					MessageBox.Show("Entry Out of Range -->" + wtConnDialog.Answer + "<--", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}
				MessageBox.Show("Invalid Entry -->" + wtConnDialog.Answer + "<--", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}

		private void setBtDisconInterval(object sender, RoutedEventArgs e)
		{
			int minutes = 0;
			WtDiscDialog wtDiscDialog = new WtDiscDialog(this);
			wtDiscDialog.Title = "Bluetooth Inactivity Timeout Minutes";
			wtDiscDialog.wtDiscDialogLblQuestion.Content = "Enter number of minutes of inactivity until BT connection drops.\r\nAllowable range is 10 to 60.";
			wtDiscDialog.wtDiscDialogTxtAnswer.Text = (sender as TextBox).Text;
			if (wtDiscDialog.ShowDialog() == true)
			{
				if (int.TryParse(wtDiscDialog.Answer, out minutes))
				{
					if (minutes > 9 && minutes < 61)
					{
						eeprBuf[eepr.BT_WAIT_DIS.IntValue()] = Convert.ToByte(minutes);
						((TextBox)sender).Text = wtDiscDialog.Answer;
						bluetoothInactivityIntervalChanged = true;
						enableBoxUpdate();
						redisplayEepromContents();
						return;
					}
					MessageBox.Show("Entry Out of Range -->" + wtDiscDialog.Answer + "<--", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}
				MessageBox.Show("Invalid Entry -->" + wtDiscDialog.Answer + "<--", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}

		private void rptFormatSelect(object sender, RoutedEventArgs e)
		{
			if ((sender as CheckBox).IsChecked.Value)
				eeprBuf[eepr.ALLRAWLOGS.IntValue()] = 1;
			else
				eeprBuf[eepr.ALLRAWLOGS.IntValue()] = 0;
			rawDataReportChanged = true;
			enableBoxUpdate();
			redisplayEepromContents();
		}

		private void cell2GEnable(object sender, RoutedEventArgs e)
		{
			if ((sender as CheckBox).IsChecked.Value)
				eeprBuf[eepr.MDM_2G_FBK.IntValue()] = 1;
			else
				eeprBuf[eepr.MDM_2G_FBK.IntValue()] = 0;
			comm2GfallbackChanged = true;
			enableBoxUpdate();
			redisplayEepromContents();
		}

		/// <summary>
		/// Shows the steps for the chosen link, tries to enter command mode, and always continues
		/// to initBoxConnection, which handles a failed attempt.
		/// </summary>
		private void connectClick(object sender, RoutedEventArgs e)
		{
			if (ConnType == connty.CT_LEGACY)
			{
				MessageBox.Show("1.)Modem box powered off\n2.)click OK\n3.)Modem box power on real soon", "Steps to Establish Modem Device Connection", MessageBoxButton.OK, MessageBoxImage.Information);
				globalBoxHookedOK = getIntoLegacyCommandMode();
			}
			else if (ConnType == connty.CT_BTLE)
			{
				MessageBox.Show("1.)Modem box operating in BTLE mode\n2.)click OK", "Steps to Establish Modem Device Connection", MessageBoxButton.OK, MessageBoxImage.Information);
				globalBoxHookedOK = getIntoBTLECommandMode();
			}
			else
			{
				MessageBox.Show("1.)Modem box operating in Bluetooth mode\n2.)click OK", "Steps to Establish Modem Device Connection", MessageBoxButton.OK, MessageBoxImage.Information);
				globalBoxHookedOK = getIntoBlueToothCommandMode();
			}
			initBoxConnection();
		}

		/// <summary>
		/// Rebuilt on every open. Each item's Tag holds the enum name so the closed handler can
		/// parse it back.
		/// </summary>
		private void conSelectDropDownOpened(object sender, EventArgs e)
		{
			ComboBox comboBox = sender as ComboBox;
			comboBox.Items.Clear();
			comboBox.Items.Add(new ComboBoxItem() { Content = connTypeLegacy, Tag = connty.CT_LEGACY.ToString() });
			comboBox.Items.Add(new ComboBoxItem() { Content = connTypeBTLE, Tag = connty.CT_BTLE.ToString() });
			comboBox.Items.Add(new ComboBoxItem() { Content = connTypeBT, Tag = connty.CT_BT.ToString() });
			comboBox.SelectedIndex = -1;
		}

		/// <summary>
		/// With nothing picked, the list is reduced to a placeholder and the state is unchanged.
		/// Otherwise the matching port object is created on first use, or closed if already open,
		/// so it can be reopened with a new port.
		/// </summary>
		private void conSelectDropDownClosed(object sender, EventArgs e)
		{
			ComboBox comboBox = sender as ComboBox;
			if (comboBox.SelectedIndex < 0)
			{
				comboBox.Items.Clear();
				comboBox.Items.Add(new ComboBoxItem() { Content = DropdownListString, IsSelected = true });
				return;
			}

			string typeName = (comboBox.SelectedItem as ComboBoxItem).Tag.ToString();
			ConnType = (connty)Enum.Parse(typeof(connty), typeName);
			if (ConnType == connty.CT_BTLE)
			{
				if (SmsBtlePort == null)
					SmsBtlePort = new SonoBtleLibrary.BtlePort();
				else if (SmsBtlePort.IsOpen)
					SmsBtlePort.Close();
			}
			else if (SmsSerialPort == null)
				SmsSerialPort = new SerialPort();
			else if (SmsSerialPort.IsOpen)
				SmsSerialPort.Close();

			setBoxStatus(connst.CS_TYPE_SELECTED);
		}

		/// <summary>
		/// Index 0 quits, index 1 cancels, and any later index is a port name from the list for the
		/// current type.
		/// </summary>
		private void portSelectDropDownOpened(object sender, EventArgs e)
		{
			ComboBox comboBox = sender as ComboBox;
			comboBox.Items.Clear();
			comboBox.Items.Add(new ComboBoxItem() { Content = QuitTheApp });
			comboBox.Items.Add(new ComboBoxItem() { Content = CancelThePick, IsSelected = true });
			string[] portNames = ConnType == connty.CT_BTLE ? SonoBtleLibrary.BtlePort.GetPortNames() : SerialPort.GetPortNames();
			foreach (string portName in portNames)
			{
				comboBox.Items.Add(new ComboBoxItem() { Content = portName });
			}
		}

		private void portSelectDropDownClosed(object sender, EventArgs e)
		{
			ComboBox comboBox = sender as ComboBox;
			bool portOpened = false;
			PortNameNow = comboBox.Text;
			// Cancel or no pick rebuilds the two fixed items. A port pick opens it, and only a
			// successful open moves to CS_PORT_SELECTED.
			if (comboBox.SelectedIndex == 1 || comboBox.SelectedIndex < 0)
			{
				comboBox.Items.Clear();
				comboBox.Items.Add(new ComboBoxItem() { Content = QuitTheApp });
				comboBox.Items.Add(new ComboBoxItem() { Content = CancelThePick, IsSelected = true });
			}
			else if (comboBox.SelectedIndex == 0)
			{
				Application.Current.Shutdown();
			}
			else if (comboBox.SelectedIndex > 1)
			{
				portOpened = OpenSmsCommPort(comboBox.Text);
				if (!portOpened)
					MessageBox.Show("Loading port didn't open, terminate app and start over", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
			else
			{
				MessageBox.Show("Internal Error Must Exit\r\n'OK' to exit program", "Internal Port Selection Error, Must Exit Program", MessageBoxButton.OK, MessageBoxImage.Question);
				Application.Current.Shutdown();
			}
			connectedToSerialPort = portOpened;
			if (portOpened)
				setBoxStatus(connst.CS_PORT_SELECTED);
		}

		/// <summary>
		/// Shuts the whole application down when this window closes, so any other open windows go
		/// with it.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			Application.Current.Shutdown();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			ContextMenu cm = this.FindResource("cmButton") as ContextMenu;
			cm.PlacementTarget = sender as Button;
			cm.IsOpen = true;
		}

		private void openFileClick(object sender, RoutedEventArgs e)
		{
			readText = null;
			OpenFileDialog openFileDialog = new OpenFileDialog() { Filter = "TEXT files (*.txt)|*.txt|All files (*.*)|*.*" };
			// The file is read inside the FileOk handler, so the dialog's return value is not
			// needed.
			openFileDialog.FileOk += new CancelEventHandler(openFileDialogFileOk);
			openFileDialog.ShowDialog();
		}

		private void openFileDialogFileOk(object sender, CancelEventArgs e)
		{
			FileInfo fileInfo = new FileInfo((sender as OpenFileDialog).FileName);
			fileName.Text = fileInfo.FullName;
			readText = File.ReadAllLines(fileInfo.FullName);
		}

		private void processFileClick(object sender, RoutedEventArgs e)
		{
			processTagMatchLists();
		}

		/// <summary>
		/// Sends "p" when a box is connected, the same command the version 0 update path uses
		/// before restarting.
		/// </summary>
		private void MainWindow_Closing(object sender, EventArgs e)
		{
			if (connectedToSmsBox)
				sendToSmsBoxNoReply(new byte[] { (byte)'p' }, true);
		}

		/// <summary>
		/// Counts as set unless both nibbles are zero, meaning the version byte is 0x00. Byte 0x01
		/// (0.1) is set.
		/// </summary>
		public bool IsVersionSet
		{
			get
			{
				return SmsBoxMajorVersion != 0 || (SmsBoxMajorVersion == 0 && SmsBoxMinorVersion != 0);
			}
			set
			{
			}
		}

		public string sendToSmsBox(string dstring, bool prefixWithCSI = false)
		{
			return sendToSmsBox(Encoding.ASCII.GetBytes(dstring), prefixWithCSI);
		}

		public void sendToSmsBoxNoReply(string dstring, bool prefixWithCSI = false)
		{
			sendToSmsBoxNoReply(Encoding.ASCII.GetBytes(dstring), prefixWithCSI);
		}

		/// <summary>
		/// Sends, sleeps a fixed two seconds, then reads only what has arrived by then. It returns
		/// an empty string when nothing came, and anything arriving later stays queued for the next
		/// read.
		/// </summary>
		public string sendToSmsBox(byte[] dbytes, bool prefixWithCSI = false)
		{
			sendToSmsBoxNoReply(dbytes, prefixWithCSI);
			System.Threading.Thread.Sleep(2000);
			int count = ConnType == connty.CT_BTLE ? SmsBtlePort.BytesToRead : SmsSerialPort.BytesToRead;
			string reply;
			if (count > 0)
			{
				byte[] recvBytes = new byte[count];
				if (ConnType != connty.CT_BTLE)
					SmsSerialPort.Read(recvBytes, 0, count);
				else
					SmsBtlePort.Read(recvBytes, 0, count);
				reply = Encoding.ASCII.GetString(recvBytes);
			}
			else
			{
				reply = string.Empty;
			}
			return reply;
		}

		/// <summary>
		/// The prefix byte, with its own wait of up to two seconds, always goes before the payload
		/// when asked for.
		/// </summary>
		public void sendToSmsBoxNoReply(byte[] dbytes, bool prefixWithCSI = false)
		{
			if (prefixWithCSI)
				sendCSI();

			if (ConnType == connty.CT_BTLE)
			{
				SmsBtlePort.Write(dbytes, 0, dbytes.Length);
				return;
			}
			SmsSerialPort.Write(dbytes, 0, dbytes.Length);
		}

		/// <summary>
		/// Discards pending input, sends the prefix byte, and waits up to two seconds for any
		/// reply. It returns true when nothing arrived or the reply lacks ':', and false only when
		/// a ':' came back.
		/// </summary>
		public bool sendCSI()
		{
			long elapsed = 0;
			if (ConnType == connty.CT_BTLE)
			{
				SmsBtlePort.DiscardInBuffer();
				SmsBtlePort.Write(escapeCSI, 0, 1);
			}
			else
			{
				SmsSerialPort.DiscardInBuffer();
				SmsSerialPort.Write(escapeCSI, 0, 1);
			}

			if (timeoutReceivedData(out elapsed, 2000))
				return true;

			int count;
			byte[] recvBytes;
			if (ConnType == connty.CT_BTLE)
			{
				count = SmsBtlePort.BytesToRead;
				recvBytes = new byte[count];
				SmsBtlePort.Read(recvBytes, 0, count);
			}
			else
			{
				count = SmsSerialPort.BytesToRead;
				recvBytes = new byte[count];
				SmsSerialPort.Read(recvBytes, 0, count);
			}
			return !Encoding.ASCII.GetString(recvBytes).Contains(":");
		}

		/// <summary>
		/// Polls the byte count every 16 ms until data appears or the duration passes. The duration
		/// is raised to at least 16 ms. It returns true when nothing arrived, and reports the time
		/// actually waited.
		/// </summary>
		public bool timeoutReceivedData(out long actualDuration, int duration = 2000)
		{
			int count = 0;
			if (duration < 16)
				duration = 16;

			Stopwatch stopwatch = Stopwatch.StartNew();
			do
			{
				count = ConnType == connty.CT_BTLE ? SmsBtlePort.BytesToRead : SmsSerialPort.BytesToRead;
				if (count > 0)
					break;
				System.Threading.Thread.Sleep(16);
			} while (stopwatch.ElapsedMilliseconds < duration);
			stopwatch.Stop();
			actualDuration = stopwatch.ElapsedMilliseconds;
			return count == 0;
		}

		private byte[] GetBytes(string str)
		{
			return Encoding.ASCII.GetBytes(str);
		}

		/// <summary>
		/// Runs on the serial port's event thread and matches the word "parameters" one byte at a
		/// time, across separate data chunks. A non-matching byte resets the position to 0. On a
		/// full match it raises the static flag and unhooks itself.
		/// </summary>
		private static void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
		{
			byte[] matchBytes = Encoding.ASCII.GetBytes("parameters");
			if (!stringHasBeenMatched)
			{
				SerialPort port = (SerialPort)sender;
				int count = port.BytesToRead;
				byte[] recvBytes = new byte[count];
				if (port.Read(recvBytes, 0, count) > 0)
				{
					foreach (byte b in recvBytes)
					{
						if (b == matchBytes[zzzMatchingIndex])
						{
							zzzMatchingIndex++;
							if (zzzMatchingIndex >= matchBytes.Length)
							{
								stringHasBeenMatched = true;
								port.DataReceived -= new SerialDataReceivedEventHandler(DataReceivedHandler);
								return;
							}
						}
						else
						{
							zzzMatchingIndex = 0;
						}
					}
				}
			}
		}

		/// <summary>
		/// Parses the loaded file into tag IDs per type, removes duplicates and sorts them, and
		/// packs them into Vx's slots in type order. It then unloads Vx into veeprBuf. If the total
		/// exceeds the slot count, it warns and changes nothing.
		/// </summary>
		public void processTagMatchLists()
		{
			clearListsAndSets();
			string tail;
			int slot;
			if (readText != null)
			{
				int currentType = -1;
				foreach (string line in readText)
				{
					if (line.Length > 0)
					{
						if (checkForMatchCommentOrCommand(line, out tail))
						{
							// A comment line whose text after the prefix starts with T or t
							// followed by a hex digit switches the current type. "//T3" selects
							// type 3.
							if (tail.Length > 1 && tail[0].ToUpper() == 'T')
							{
								char typeChar = tail[1].ToUpper();
								if (typeChar.IsHex())
									currentType = typeChar.ToValue();
							}
						}
						else
						{
							char[] separators = new char[] { ' ', ',' };
							foreach (string token in line.Split(separators, StringSplitOptions.RemoveEmptyEntries))
							{
								int tagId = 0;
								// Numbers from 1 to 65535 are kept, and anything else is ignored.
								// IDs that appear before any type line are dropped, because
								// currentType is still -1.
								if (int.TryParse(token, out tagId) && tagId > 0 && tagId < 65536 && currentType >= 0)
									tagIdLists[currentType].Add(tagId);
							}
						}
					}
				}
			}
			else
			{
				MessageBox.Show("No file data to process.", "File Process Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			totalParsedTagIDs = 0;
			for (int i = 0; i < 16; i++)
			{
				tagIdSets[i] = new SortedSet<int>(tagIdLists[i]);
				totalParsedTagIDs += tagIdSets[i].Count;
			}
			if (totalParsedTagIDs > Vx.idSlots.Length)
			{
				MessageBox.Show(string.Format("{0} tag IDs found, the device holds at most {1}.", totalParsedTagIDs, Vx.idSlots.Length), "File Process Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			// Slots are filled in type order. With type 3 holding {5, 9} and type 7 holding {2},
			// the slots are 5, 9, 2, tagFirstSlot[3] is 0 and tagFirstSlot[7] is 2. Empty types
			// keep their old first slot.
			slot = 0;
			for (int i = 0; i < 16; i++)
			{
				Vx.tagIdCount[i] = tagIdSets[i].Count;
				if (tagIdSets[i].Count > 0)
				{
					Vx.tagFirstSlot[i] = slot;
					foreach (int tagId in tagIdSets[i])
						Vx.idSlots[slot++] = tagId;
				}
			}

			// Flags the change only when unload succeeds; otherwise nothing is queued for Update.
			if (Vx.unload(ref veeprBuf))
			{
				tagMatchFileChanged = true;
				enableBoxUpdate();
				redisplayEepromContents();
			}
		}

		public bool checkForMatchCommentOrCommand(string str, out string tail)
		{
			// Two backslashes or two forward slashes mark a comment or command. tail is the rest
			// of the line after those two characters.
			string[] prefixes = new string[] { "\\\\", "//" };
			if (str.Length > 1)
			{
				foreach (string prefix in prefixes)
				{
					if (str.StartsWith(prefix))
					{
						tail = str.Substring(2);
						return true;
					}
				}
			}
			tail = str;
			return false;
		}

		public void clearListsAndSets()
		{
			for (int i = 0; i < tagIdLists.Length; i++)
				tagIdLists[i] = new List<int>();
			for (int i = 0; i < tagIdSets.Length; i++)
				tagIdSets[i] = new SortedSet<int>();
		}

		/// <summary>
		/// Sends one command per byte that differs from the baseline, for example offset 0x1A with
		/// value 5 sends "v01A&gt;05". The baseline is not updated here; the reread after commit
		/// refreshes it.
		/// </summary>
		public void updateVeepromInSmsBox()
		{
			for (int i = 0; i < veeprMaxSize; i++)
			{
				if (veeprBuf[i] != veeprBufBaseline[i])
				{
					string cmdstr = string.Format("v{0:X3}>{1:X2}", i, veeprBuf[i]);
					sendToSmsBoxNoReply(cmdstr, true);
				}
			}
			tagMatchFileChanged = false;
		}

		[Conditional("DEBUG")]
		public void displayParseResults()
		{
		}

		/// <summary>
		/// Starts each 16-byte row with a line break and a four-digit hex offset, and adds an extra
		/// space before bytes 0 and 8 of each row. The output therefore begins with "\r\n".
		/// </summary>
		public string formHexDisplay(byte[] data, int dataLength)
		{
			string display = string.Empty;
			for (int i = 0; i < dataLength; i++)
			{
				if (i % 16 == 0)
					display += string.Format("\r\n{0:X4}:", i);
				if (i % 8 == 0)
					display += " ";
				display += string.Format(" {0:X2}", data[i]);
			}
			return display;
		}

		/// <summary>
		/// Lowercase variant over eeprBuf. With pretty set, it adds two-digit offsets and an ASCII
		/// column in which bytes outside 32 to 126 show as '.'.
		/// </summary>
		private string formEepromHexDisplay(bool pretty = false)
		{
			string display = string.Empty;
			for (int i = 0; i < eeprSize; i++)
			{
				if (pretty)
				{
					if (i % 16 == 0 && i == 0)
						display += string.Format("{0:x2}: ", i);
					else if (i % 16 == 0)
						display += string.Format("\r\n{0:x2}: ", i);
					else if (i % 8 == 0)
						display += " ";
				}
				else if (i % 16 == 0 && i != 0)
				{
					display += "\r\n";
				}

				display += string.Format("{0:x2}", eeprBuf[i]);
				if (i % 16 != 15)
					display += " ";

				if (pretty && i % 16 == 15)
				{
					display += " ";
					for (int j = i - 15; j < i + 1; j++)
					{
						if (j % 8 == 0)
							display += " ";
						char ch = (char)eeprBuf[j];
						display += string.Format("{0}", (ch >= ' ' && ch < 127) ? ch : '.');
					}
				}
			}
			display += "\r\n";
			return display;
		}

		/// <summary>
		/// Pads the length up to a multiple of 16 with blank cells. A length of 20 becomes 32 with
		/// 12 blanks, so the last row keeps its width. The pretty ASCII column shows padding as
		/// spaces.
		/// </summary>
		private string formByteArrayHexDisplay(byte[] data, uint length, bool pretty = false)
		{
			string display = string.Empty;
			uint paddedLength;
			uint remainder = length % 16;
			if (remainder > 0)
				paddedLength = length - remainder + 16;
			else
				paddedLength = length;

			for (int i = 0; i < paddedLength; i++)
			{
				if (pretty)
				{
					if (i % 16 == 0 && i == 0)
						display += string.Format("{0:X2}: ", i);
					else if (i % 16 == 0)
						display += string.Format("\r\n{0:X2}: ", i);
					else if (i % 8 == 0)
						display += " ";
				}
				else if (i % 16 == 0 && i != 0)
				{
					display += "\r\n";
				}

				if (i < length)
					display += string.Format("{0:X2}", data[i]);
				else
					display += "  ";

				if (i % 16 != 15)
					display += " ";

				if (pretty && i % 16 == 15)
				{
					display += " ";
					for (int j = i - 15; j < i + 1; j++)
					{
						if (j % 8 == 0)
							display += " ";
						char ch;
						if (j < length)
							ch = (char)data[j];
						else
							ch = ' ';
						display += string.Format("{0}", (ch >= ' ' && ch < 127) ? ch : '.');
					}
				}
			}
			display += "\r\n";
			return display;
		}

		/// <summary>
		/// Blocks the calling thread for at least one second, because values below 1 are raised to
		/// 1.
		/// </summary>
		private void WaitSecondsSleep(int SecondsCount)
		{
			if (SecondsCount < 1)
				SecondsCount = 1;
			System.Threading.Thread.Sleep(SecondsCount * 1000);
		}

		/// <summary>
		/// Returns to the caller at its first await, so the caller continues without waiting for
		/// the delay.
		/// </summary>
		private async void WaitSecondsDelay(int SecondsCount)
		{
			if (SecondsCount < 1)
				SecondsCount = 1;
			await Task.Run(async () =>
			{
				await Task.Delay(SecondsCount * 1000);
			});
		}

		/// <summary>
		/// Removes the minimize and maximize boxes, adds the title-bar help button, and applies the
		/// style change with SWP_FRAMECHANGED. It then hooks window messages so the help click can
		/// be caught.
		/// </summary>
		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			IntPtr hwnd = new WindowInteropHelper(this).Handle;
			uint styles = GetWindowLong(hwnd, GWL_STYLE);
			styles &= ~(WS_MINIMIZEBOX | WS_MAXIMIZEBOX);
			SetWindowLong(hwnd, GWL_STYLE, styles);
			styles = GetWindowLong(hwnd, GWL_EXSTYLE);
			styles |= WS_EX_CONTEXTHELP;
			SetWindowLong(hwnd, GWL_EXSTYLE, styles);
			SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOZORDER | SWP_FRAMECHANGED);
			((HwndSource)PresentationSource.FromVisual(this)).AddHook(HelpHook);
		}

		private IntPtr HelpHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			// The low four bits of a system command's wParam are used by the system, so they are
			// masked off before comparing with SC_CONTEXTHELP.
			if (msg == WM_SYSCOMMAND && ((int)wParam & 0xFFF0) == SC_CONTEXTHELP)
			{
				HelpInvoker();
				handled = true;
			}
			return IntPtr.Zero;
		}

		private void HelpInvoker()
		{
			// Opens the help file by a relative name, so the path is resolved from the process's
			// current directory.
			F.Help.ShowHelp(null, "SurSmsHelp.chm");
		}

		private void myF1Key(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.F1)
			{
				HelpInvoker();
				return;
			}
		}
	}
}
