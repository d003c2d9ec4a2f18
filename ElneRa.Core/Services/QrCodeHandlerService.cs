/*
 * Turns a scanned QR code into a project structure. SetupVideoAndCapture starts the camera with
 * AnalyzeFrame as the frame handler. The first frame that decodes as a QR code stops the camera
 * and goes to ParseCode, which reads the JSON payload and then runs CreateStructure on the UI
 * dispatcher. CreateStructure finds or creates the project, walks or builds the group path, adds
 * bolts to the last group and saves. Results and errors reach the caller only through the
 * delegates passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using ElneRa.Core.Models;
using Newtonsoft.Json;
using ZXing;
using Point = System.Windows.Point;

namespace ElneRa.Core.Services
{
	public class QrCodeHandlerService
	{
		private readonly Action<BitmapImage> _showImage;
		private readonly Action _stopQrScan;
		private readonly Action<string> _errorGettingQrCode;
		private readonly Action<ProjectGroup, string> _doneGettingQrCode;
		private readonly IProjectsService _projectsService;
		private readonly ICameraService _cameraService;
		private readonly BarcodeReader _barcodeReader;

		public QrCodeHandlerService(Action<BitmapImage> showImage, Action stopQrScan, Action<string> errorGettingQrCode, Action<ProjectGroup, string> doneGettingQrCode, IProjectsService projectsService, ICameraService cameraService)
		{
			_showImage = showImage;
			_stopQrScan = stopQrScan;
			_errorGettingQrCode = errorGettingQrCode;
			_doneGettingQrCode = doneGettingQrCode;
			_projectsService = projectsService;
			_cameraService = cameraService;

			// Only QR codes are looked for. TryHarder spends more time per image to find harder
			// codes, and PureBarcode false lets the code sit anywhere in the frame.
			_barcodeReader = new BarcodeReader
			{
				Options =
				{
					PureBarcode = false,
					TryHarder = true,
					PossibleFormats = new List<BarcodeFormat>
					{
						BarcodeFormat.QR_CODE
					}
				}
			};
		}
		/// <summary>
		/// Frames without a code return early, so scanning goes on; the camera stops only on a
		/// successful decode.
		/// </summary>
		private void AnalyzeFrame(System.Drawing.Bitmap img)
		{
			//Decode it with ZXing framework
			Result result = _barcodeReader.Decode(img);

			//If some barcode detected than get it
			if (result == null) return;
			// Stop camera
			_cameraService.Stop();

			ParseCode(result.Text);
		}

		/// <summary>
		/// Public, so it also works without the camera. Callbacks and CreateStructure run through
		/// Application.Current.Dispatcher, so the observable collections are changed on the UI
		/// thread.
		/// </summary>
		public void ParseCode(string barcodeResultText)
		{
			QrCodeContainer container;
			try
			{
				QrCodeFlatContainer codeContainer = JsonConvert.DeserializeObject<QrCodeFlatContainer>(barcodeResultText);
				container = new QrCodeContainer(codeContainer);
			}
			catch (Exception)
			{
				// Any other QR code, JSON or not, is not one of ours.
				Application.Current.Dispatcher.Invoke(() => _errorGettingQrCode("We could not recognize the QR scanned."));
				return;
			}

			// A payload that parses but fails IsComplete gets the same error message as one that
			// does not parse.
			if (!container.IsComplete())
			{
				Application.Current.Dispatcher.Invoke(() => _errorGettingQrCode("We could not recognize the QR scanned."));
				return;
			}

			Application.Current.Dispatcher.Invoke(() => CreateStructure(container));
		}

		private void CreateStructure(QrCodeContainer container)
		{
			// The name joins the four fields with single spaces, except for two spaces between
			// Rotor_Size and Power_Rating, so A, B, C, D gives "A B  C D". Existing projects are
			// matched on this exact string, and SingleOrDefault throws if two projects share it.
			string projectName = container.Turbine_ID + " " + container.Rotor_Size + "  " + container.Power_Rating + " " + container.Mark;

			var thisProject = _projectsService.Projects.SingleOrDefault(p => p.ProjectName == projectName);
			if (thisProject == null)
			{
				thisProject = new Project(projectName) { Saved = true };
				_projectsService.Projects.Add(thisProject);
			}

			var extraData = new Dictionary<string, string>
			{
				{"Turbine_ID", container.Turbine_ID },
				{"Rotor_Size", container.Rotor_Size },
				{"Power_Rating",  container.Power_Rating },
				{"Mark",  container.Mark }
			};

			// ExtraData is replaced on every scan.
			thisProject.ExtraData = extraData;

			ProjectGroup lastGroup = null;
			var children = thisProject.MainGroups;
			var thisCounter = 0;
			// Path lists group names from the top level down, and lastOne marks the final segment,
			// which receives the bolt data. An empty Path skips the loop and leaves lastGroup null
			// for the callback.
			int lastOne = container.Path.Count() - 1;


			foreach (var path in container.Path)
			{
				// Each segment is looked up by LevelName among the current children. A match is
				// reused, so scanning the same path again creates no duplicate groups.
				var existingGroup = children.SingleOrDefault(l => l.LevelName == path);
				if (existingGroup != null)
				{
					children = existingGroup.Children;
					lastGroup = existingGroup;
				}
				else
				{
					// A new top-level group gets no parent and MainGroups.Count + 1, so with two
					// groups it gets 3. A deeper group gets lastGroup as its parent and the
					// current child count, so the first child gets 0.
					if (thisCounter == 0)
					{
						var mgc = thisProject.MainGroups.Count + 1;
						var mainGroup = new ProjectGroup(thisProject.Id, null, mgc) { LevelName = path };
						children.Add(mainGroup);
						children = mainGroup.Children;
						lastGroup = mainGroup;
					}
					else
					{
						var mgc = children.Count;
						var mainGroup = new ProjectGroup(thisProject.Id, lastGroup, mgc) { LevelName = path };
						children.Add(mainGroup);
						children = mainGroup.Children;
						lastGroup = mainGroup;
					}
				}

				// At the last segment, the group's forces and description are overwritten from the
				// code on each scan; the .Value reads throw if a field is null.
				if (thisCounter == lastOne)
				{
					// This is the last, add properties, complete, we wont add any more groups below this one.
					lastGroup.MinCharacteristicPretensionForce =
						container.Bolt_kN_min_characteristic_pretension.Value;
					lastGroup.MinPretensionForce = container.Bolt_kN_min_pretension.Value;
					lastGroup.MaxPretensionForce = container.Bolt_kN_max_pretension.Value;
					lastGroup.SpringConstant = container.Bolt_liniar_relationship_kN_mm.Value;
					lastGroup.Description = $"Number of bolts: {container.Number_of_Bolts}, tags: {container.Number_of_Tags}";

					// Bolts are added only to an empty group, so a repeated scan updates the
					// forces but keeps the existing bolts and their data.
					if (lastGroup.Bolts.Any())
						continue;

					// One bolt is created per tag, numbered 1 to Number_of_Tags.
					for (var i = 0; i < container.Number_of_Tags; i++)
					{
						if (!Enum.TryParse(container.Bolt_M_size, true, out BoltSizes mSize))
						{
							mSize = BoltSizes.NotSelected;
						}

						// Grades are turned into Materials names by replacing dots with
						// underscores and adding a Gr prefix, so "8.8" becomes "Gr8_8". Parsing
						// ignores case, and unknown text falls back to NotSelected.
						string containerBoltMaterialGrade = container.Bolt_Material_Grade.Replace('.', '_');
						if (!containerBoltMaterialGrade.StartsWith("Gr"))
						{
							containerBoltMaterialGrade = "Gr" + containerBoltMaterialGrade;
						}

						if (!Enum.TryParse(containerBoltMaterialGrade, true, out Materials material))
						{
							material = Materials.NotSelected;
						}

						if (!Enum.TryParse(container.Bolt_Type, true, out BoltTypes boltType))
						{
							boltType = BoltTypes.NotSelected;
						}

						var b = new Bolt(lastGroup.Id)
						{
							BoltType = boltType,
							Material = material,
							BoltSize = mSize,
							ApxLength = container.Nom_Bolt_Length_mm.Value,
							ProjectReference = thisProject.Id,
							SpringConstant = container.Bolt_liniar_relationship_kN_mm.ToString(),
							BoltNumber = i + 1
						};
						lastGroup.Bolts.Add(b);
					}
				}

				thisCounter++;
			}
			// Version goes up on every scan, even when nothing changed.
			thisProject.Version++;

			_projectsService.SaveAll();
			// The callback gets the deepest group on the path and the path segments joined with
			// spaces.
			_doneGettingQrCode((lastGroup), string.Join(" ", container.Path));
		}
		/// <summary>
		/// Frames pass through ContrastCorrection(50) before they reach AnalyzeFrame, and the
		/// camera is started only after this setup.
		/// </summary>
		public void SetupVideoAndCapture()
		{
			_cameraService.SetupVideoAndCapture(_showImage, _stopQrScan, AnalyzeFrame, new AForge.Imaging.Filters.ContrastCorrection(50), true);
			_cameraService.Start();
		}
	}
}
