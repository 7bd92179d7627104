/*
 * Drives the main window through xUnit facts, giving each test a new temp folder of small PNG
 * pictures, making that folder the current directory, and then creating and showing the form. Each
 * dialog answer is scheduled with Answer before the click that opens the dialog. That click blocks
 * inside the modal dialog while a Windows Forms timer, ticking on the same message loop, fills in
 * the file name and presses a button. Private fields and the toolbar handler are reached by
 * reflection through Get and ClickToolBar. Run chains load, add and Start, then pumps messages
 * until the status panel reads Finished or sixty seconds pass.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SR_interface.Tests
{
	/// <summary>
	/// Each test drives Form1 as Main creates it, started from a folder of pictures that the test
	/// makes, and answers the file dialogs as a user would.
	/// </summary>
	public class Form1Tests
	{
		/// <summary>
		/// Includes non-public instance members so GetField and GetMethod can find private designer
		/// fields and handlers; static members are left out.
		/// </summary>
		const BindingFlags Members = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

		[Fact]
		public void StartShowsTheMainWindowWithItsToolbarImages()
		{
			using (var form = Start(Folder()))
			{
				Assert.Equal("Super Resolution GUI 1.0", form.Text);
				Assert.Equal(6, Get<ImageList>(form, "imageList1").Images.Count);
				Assert.Equal(5, Get<ToolBar>(form, "toolBar1").Buttons.Count);
				Assert.Equal("File", form.Menu.MenuItems[0].Text);
			}
		}

		[Fact]
		public void LoadMultipleImagesListsTheFolderAndShowsTheChosenPicture()
		{
			string folder = Folder();
			// Starts in the temp root rather than in the picture folder, so the count of three
			// checks that the list comes from the chosen file's folder and not from the current
			// directory.
			using (var form = Start(Path.GetTempPath()))
			{
				Answer(Path.Combine(folder, "B.PNG"));
				Get<MenuItem>(form, "menuItemLoadMultiple").PerformClick();

				Assert.Equal(3, Get<ListBox>(form, "listBoxImNames").Items.Count);
				Assert.Equal(Path.Combine(folder, "B.PNG"), form.FileArray[Get<int>(form, "nSelectedFile")]);
				// Forty is the width that Folder gives all three pictures.
				Assert.Equal(40, Get<PictureBox>(form, "pictureBoxImageSelected").Image.Width);
			}
		}

		[Fact]
		public void NextAndPreviousWrapAroundTheList()
		{
			string folder = Folder();
			using (var form = Start(folder))
			{
				ClickToolBar(form, 0, Path.Combine(folder, "A.PNG"));
				var list = Get<ListBox>(form, "listBoxImNames");
				// With three entries, Next (button 2) from index 2 is expected to wrap to 0, and
				// Previous (button 1) from 0 to wrap back to 2.
				list.SelectedIndex = 2;

				ClickToolBar(form, 2);
				Assert.Equal(0, list.SelectedIndex);
				ClickToolBar(form, 1);
				Assert.Equal(2, list.SelectedIndex);

				// Cancelling the load dialog is expected to leave the list empty, and Next on an
				// empty list must then leave it empty.
				Answer(null);
				ClickToolBar(form, 0);
				ClickToolBar(form, 2);
				Assert.Empty(list.Items);
			}
		}

		[Fact]
		public void DeleteImageMovesTheSelectionToThePictureBefore()
		{
			string folder = Folder();
			using (var form = Start(folder))
			{
				ClickToolBar(form, 0, Path.Combine(folder, "A.PNG"));
				var list = Get<ListBox>(form, "listBoxImNames");
				list.SelectedIndex = 2;
				string deleted = (string)form.FileArray[2];

				Get<Button>(form, "buttonDeleteImage").PerformClick();

				Assert.Equal(2, form.FileArray.Count);
				Assert.Equal(2, list.Items.Count);
				Assert.DoesNotContain(deleted, form.FileArray.Cast<string>());
				// Removing index 2 of three leaves indices 0 and 1, so the selection is expected
				// on 1.
				Assert.Equal(1, list.SelectedIndex);
			}
		}

		[Fact]
		public void StartRefusesMissingPicturesAndPicturesOfDifferentSizes()
		{
			string folder = Folder();
			// Fifty wide against the forty of the other pictures, so adding it makes the sizes
			// differ.
			Picture(folder, "WIDE.PNG", 0, 50);
			using (var form = Start(folder))
			{
				var message = Get<StatusBarPanel>(form, "statusBarPanelMessage");
				Get<Button>(form, "startButton").PerformClick();
				Assert.Equal("Please load input images for SR", message.Text);

				Add(form, Path.Combine(folder, "A.PNG"));
				// A non-numeric iteration count should raise a message box, which Answer(null)
				// closes with OK; Start staying enabled shows the run never began.
				Get<TextBox>(form, "textBoxIterNum").Text = "three";
				Answer(null);
				Get<Button>(form, "startButton").PerformClick();
				Assert.True(Get<Button>(form, "startButton").Enabled);

				Add(form, Path.Combine(folder, "WIDE.PNG"));
				Get<Button>(form, "startButton").PerformClick();
				Assert.Equal("One of the images have different size than others", message.Text);
			}
		}

		[Fact]
		public void StartAfterLoadSingleImageFinishesWithTheEnlargedResults()
		{
			string folder = Folder();
			// Same scene as B.PNG under another name, so the run reads a file that the Folder
			// defaults do not name.
			Picture(folder, "LONGER.PNG", 2, 40);
			using (var form = Start(folder))
			{
				int reportThread = 0;
				// Keeps the thread of the last EnabledChanged; it stays 0 if the event never
				// fires, and the assertion then fails.
				Get<Button>(form, "startButton").EnabledChanged += (sender, e) => reportThread = Thread.CurrentThread.ManagedThreadId;
				Run(form, folder, "LONGER.PNG");

				Assert.Equal(Thread.CurrentThread.ManagedThreadId, reportThread);
				Assert.True(Get<Button>(form, "buttonSaveImage").Enabled);
				Assert.True(Get<Button>(form, "buttonSaveInitial").Enabled);
				Assert.True(Get<MenuItem>(form, "menuItemSaveSR").Enabled);
				Assert.True(Get<MenuItem>(form, "menuItemSaveUpref").Enabled);
				using (var before = new Bitmap(form.rootDirectory + "\\SRbefore.jpg"))
				using (var after = new Bitmap(form.rootDirectory + "\\SRafter.jpg"))
				{
					// The 40 by 30 inputs are expected to come back doubled, at 80 by 60, with the
					// default factor.
					Assert.Equal(new Size(80, 60), before.Size);
					Assert.Equal(new Size(80, 60), after.Size);
					// Counts pixels whose red channel moved by more than 8 between the two saved
					// results; over 100 of the 4800 must change.
					int changed = 0;
					for (int y = 0; y < 60; y++)
						for (int x = 0; x < 80; x++)
							if (Math.Abs(before.GetPixel(x, y).R - after.GetPixel(x, y).R) > 8) changed++;
					Assert.True(changed > 100, changed + " pixels changed");
				}
			}
		}

		[Fact]
		public void SteepestDescentRunsWithTheChosenFactorAndWindow()
		{
			string folder = Folder();
			using (var form = Start(folder))
			{
				Get<RadioButton>(form, "radioButtonSD").Checked = true;
				// Factor index 2 is expected to give 120 by 90 from 40 by 30, a factor of three.
				Get<ComboBox>(form, "comboBoxMagnificationFactor").SelectedIndex = 2;
				Get<ComboBox>(form, "comboBoxGaussSize").SelectedIndex = 1;
				Run(form, folder);

				Assert.Equal(2, form.sigmaW);
				Assert.Equal(3 * 2, Get<ProgressBar>(form, "progressBar").Maximum);
				using (var after = new Bitmap(form.rootDirectory + "\\SRafter.jpg"))
					Assert.Equal(new Size(120, 90), after.Size);
			}
		}

		[Fact]
		public void TheResultIsShownAndSavedInTheChosenFormat()
		{
			string folder = Folder(), saved = Path.Combine(folder, "saved.png");
			using (var form = Start(folder))
			{
				Run(form, folder);
				ClickToolBar(form, 3);
				// Toolbar button 3 is expected to show the result at its full 80 by 60.
				Assert.Equal(new Size(80, 60), Get<PictureBox>(form, "pictureBoxImageSelected").Size);

				// Filter 5 is expected to write PNG, which is checked through the RawFormat GUID.
				Get<SaveFileDialog>(form, "saveFileDialog1").FilterIndex = 5;
				Answer(saved);
				Get<MenuItem>(form, "menuItemSaveSR").PerformClick();

				using (var image = Image.FromFile(saved))
				{
					Assert.Equal(ImageFormat.Png.Guid, image.RawFormat.Guid);
					Assert.Equal(new Size(80, 60), image.Size);
				}

				// After the file is removed, a cancelled save must not write it again.
				File.Delete(saved);
				Answer(null);
				Get<MenuItem>(form, "menuItemSaveSR").PerformClick();
				Assert.False(File.Exists(saved));
			}
		}

		/// <summary>A new folder with A.PNG, B.PNG (A shifted by two pixels) and C.PNG.</summary>
		static string Folder()
		{
			// The "N" format gives 32 hex digits with no hyphens, so every call gets its own
			// folder.
			string folder = Path.Combine(Path.GetTempPath(), "sr-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			Picture(folder, "A.PNG", 0, 40);
			Picture(folder, "B.PNG", 2, 40);
			Picture(folder, "C.PNG", 5, 40);
			return folder;
		}

		static void Picture(string folder, string name, int shift, int width)
		{
			// All pictures are 30 rows high; shift moves the ellipse and the rectangle right
			// together, and at width 40 a shift of 5 still ends the rectangle at column 39.
			using (var scene = new Bitmap(width, 30))
			using (var g = Graphics.FromImage(scene))
			{
				g.Clear(Color.White);
				g.FillEllipse(Brushes.Black, 8 + shift, 6, 16, 14);
				g.FillRectangle(Brushes.Gray, 26 + shift, 14, 8, 12);
				scene.Save(Path.Combine(folder, name), ImageFormat.Png);
			}
		}

		/// <summary>Starts the program as the README says: from the folder of the pictures.</summary>
		static Form1 Start(string folder)
		{
			// The current directory is process-wide, so each test sets it before creating the
			// form.
			Directory.SetCurrentDirectory(folder);
			var form = new Form1();
			form.Show();
			// Lets the load and first paint messages run before the test touches the controls.
			Application.DoEvents();
			return form;
		}

		/// <summary>File > Load Single Image for A.PNG and Add Image for the second, then Start.</summary>
		static void Run(Form1 form, string folder, string second = "B.PNG")
		{
			Answer(Path.Combine(folder, "A.PNG"));
			Get<MenuItem>(form, "menuItemLoadSingle").PerformClick();
			Add(form, Path.Combine(folder, second));
			Get<Button>(form, "startButton").PerformClick();

			var status = Get<StatusBarPanel>(form, "statusBarPanelStatus");
			var clock = Stopwatch.StartNew();
			// Pumping messages lets updates from the worker reach the controls; the sleep keeps
			// the loop from spinning at full speed.
			while (status.Text != "Finished" && clock.Elapsed.TotalSeconds < 60)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			Assert.Equal("Finished", status.Text);
		}

		static void Add(Form1 form, string path)
		{
			Answer(path);
			Get<Button>(form, "buttonAddImage").PerformClick();
		}

		static void ClickToolBar(Form1 form, int index, string answer = null)
		{
			if (answer != null) Answer(answer);
			var toolBar = Get<ToolBar>(form, "toolBar1");
			// ToolBar buttons have no PerformClick, so the private handler is invoked with the
			// event arguments a real click would carry.
			typeof(Form1).GetMethod("toolBar1_ButtonClick", Members)
				.Invoke(form, new object[] { toolBar, new ToolBarButtonClickEventArgs(toolBar.Buttons[index]) });
		}

		/// <summary>
		/// Answers the next file dialog as a user would, once it has been open a second (Mono's
		/// dialog lists the folder on a thread of its own, and an answer before that can hang it):
		/// types the path into its file name box and presses its Open or Save button; with no path,
		/// presses Cancel or a message box's OK.
		/// </summary>
		static void Answer(string path)
		{
			// A Windows Forms timer ticks on the UI thread, so it still runs inside the modal loop
			// of the dialog it answers.
			var timer = new System.Windows.Forms.Timer { Interval = 1000 };
			bool open = false;
			timer.Tick += (sender, e) =>
			{
				var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
				if (dialog == null) return;
				// The first tick that sees the dialog only marks it, so it has been open for at
				// least one full interval before the answer.
				if (!open) { open = true; return; }
				// Stopping here means one Answer call handles exactly one dialog.
				timer.Dispose();
				if (path == null)
				{
					dialog.Controls.OfType<Button>().First(b => b.Text == "Cancel" || b.Text == "OK").PerformClick();
					return;
				}
				// An exact type match skips ComboBox subclasses, and the topmost remaining box is
				// taken as the file name box.
				dialog.Controls.OfType<ComboBox>().Where(c => c.GetType() == typeof(ComboBox)).OrderBy(c => c.Top).First().Text = path;
				dialog.Controls.OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
			};
			timer.Start();
		}

		static T Get<T>(Form1 form, string name)
		{
			// An unknown name makes GetField return null and throw here; a field of another type
			// fails the cast.
			return (T)typeof(Form1).GetField(name, Members).GetValue(form);
		}
	}
}
