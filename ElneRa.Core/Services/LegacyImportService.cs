/*
 * Reads projects from a legacy binary format and adds them to the shared project list. Load opens
 * each file in turn and calls ReadProject. ReadProject parses the project header and the bolt
 * settings the project shares, then calls ReadBolt once per bolt record, and ReadBolt calls
 * ReadElongation once per measurement record, so the calls follow the byte order of the file. All
 * bolts of a project go into one new top-level group. Projects whose Id is already in the list are
 * skipped with a message, and the list is saved only after every file has parsed.
 */
using ElneRa.Core.Models;
using ElneRa.Core.Repositories;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;

namespace ElneRa.Core.Services
{
	public class LegacyImportService : ILegacyImportService
	{
		private readonly IProjectsService _projectsService;

		/// <summary>
		/// Highest project and bolt record version these readers accept; a record with a newer
		/// version is rejected by an exception rather than read with the wrong layout.
		/// </summary>
		private const int FileVersion = 2;

		/// <summary>
		/// Fixed size in bytes of each elongation's stored graph; ReadElongation reads exactly this
		/// many bytes, so every later read depends on it.
		/// </summary>
		public const int GraphPoints = 250;

		public LegacyImportService(IProjectsService projectsService)
		{
			_projectsService = projectsService;
		}

		/// <summary>
		/// Any exception, from opening a file to the final save, ends the whole import with AllGood
		/// false. Projects added to the list before the failure stay in memory, but SaveAll is not
		/// reached. Messages only report skipped duplicates.
		/// </summary>
		public ImportResult Load(IEnumerable<string> fileNames)
		{
			var result = new ImportResult();
			var messages = new List<string>();
			result.Messages = messages;
			try
			{
				foreach (var file in fileNames)
				{
					using (var inputStream = new FileStream(file, FileMode.Open, FileAccess.Read))
					{
						using (var reader = new BinaryReader(inputStream))
						{
							var project = ReadProject(reader);
							// Duplicates are found by project Id, not by name, so importing the
							// same file twice leaves the list unchanged and adds a message
							// instead.
							if (_projectsService.GetProjectFromId(project.Id) != null)
							{
								messages.Add(file + " already imported");
								continue;
							}

							_projectsService.Projects.Add(project);
						}
					}
				}

				result.AllGood = true;
				_projectsService.SaveAll();
			}
			catch (Exception e)
			{
				Logger.Log(e);
				result.AllGood = false;
			}

			return result;
		}

		/// <summary>
		/// Reads one project record. Fields have a fixed order and width and no markers, so adding,
		/// removing or reordering a read shifts every later value. The order is magic value,
		/// version, Id text, name, description and a flag, then the version 2 flag, the shared bolt
		/// settings and the bolt records.
		/// </summary>
		private Project ReadProject(BinaryReader reader)
		{
			// The leading integer must equal this magic value; any other value means the stream is
			// not a project record, and the import fails.
			if (reader.ReadInt32() != 0x43420001)
			{
				throw new Exception();
			}

			var version = reader.ReadInt32();
			if (version > FileVersion)
			{
				throw new Exception();
			}

			// The Id is stored as text and kept as the project Id, which is what Load compares to
			// detect an earlier import.
			if (!Guid.TryParse(reader.ReadString(), out var projectId))
			{
				throw new Exception("Could not read project ID GUID");
			}

			var projectName = reader.ReadString();
			var projectDescription = reader.ReadString();
			var hasValidPretension = reader.ReadBoolean();

			var project = new Project(projectName);
			project.ProjectDescription = projectDescription;
			project.Id = projectId;
			project.Saved = true;
			// All bolts of the file are placed under this one group. It gets a new Id on every
			// import, while the project keeps the Id from the file.
			var mainGroup = new ProjectGroup
			{
				LevelName = "Level 1",
				SaveComment = "Imported group",
				Id = Guid.NewGuid(),
				ProjectReference = project.Id
			};

			mainGroup.UpdateModifiedDate();
			project.MainGroups.Add(mainGroup);

			//Old property, not in use hasValidPretension, but still saved.
			if (version >= 2)
			{
				hasValidPretension = reader.ReadBoolean();
			}

			// These settings appear once per project and are copied into every bolt below. Each
			// value must be read even when it is not assigned, so that the stream stays aligned.
			var nomBoltLengthMm = reader.ReadDouble();
			var flangeTestingMode = reader.ReadBoolean();
			var flange = reader.ReadDouble();
			var totalNumberOfNuts = reader.ReadDouble();
			var material = (Materials)reader.ReadInt32();
			var boltType = (BoltTypes)reader.ReadInt32();
			var boltSize = (BoltSizes)reader.ReadInt32();
			var DAxialMm = reader.ReadDouble();
			var numberOfNutsAndWashers = reader.ReadInt32();
			// numberOfPanels is the number of bolt records that follow, and each record becomes
			// one Bolt.
			var numberOfPanels = reader.ReadInt32();

			for (int i = 0; i < numberOfPanels; i++)
			{
				var bolt = new Bolt(mainGroup.Id)
				{
					Material = material,
					BoltType = boltType,
					BoltSize = boltSize,
					ApxLength = nomBoltLengthMm,
					Flange = DAxialMm.ToString(),
					NrWashers = numberOfNutsAndWashers.ToString(),
					ProjectReference = projectId
				};

				ReadBolt(bolt, reader);

				mainGroup.Bolts.Add(bolt);
			}

			return project;
		}

		/// <summary>
		/// Fills a bolt that already holds the project settings from one bolt record, then appends
		/// its elongations in file order.
		/// </summary>
		private void ReadBolt(Bolt bolt, BinaryReader reader)
		{
			var header = reader.ReadInt32();
			// Bolt records carry their own magic value and version, checked the same way as the
			// project header.
			if (header != 0x43420002)
			{
				throw new Exception();
			}

			var version = reader.ReadInt32();
			if (version > FileVersion)
			{
				throw new Exception();
			}

			var tag = reader.ReadString();
			var boltName = reader.ReadString();
			var gain = reader.ReadDouble();
			var delay = reader.ReadDouble();
			var range = reader.ReadDouble();
			var correctedECoefficient = reader.ReadDouble();

			var hasValidAverage = reader.ReadBoolean();
			bolt.Tag = tag;
			// The stored name must be "Bolt " followed by an integer, so "Bolt 12" gives 12. Any
			// other text makes int.Parse throw, which fails the whole import.
			bolt.BoltNumber = int.Parse(boltName.Replace("Bolt ", ""));
			bolt.Delay = delay;
			bolt.Gain = gain;
			bolt.Range = range;
			bolt.Correction = correctedECoefficient;

			//After version 2, this is never used but has to be read, it was: bolt.PulseCalibrationIsValid
			if (version >= 2)
			{
				bool pulseCalibrationIsValid = reader.ReadBoolean();
			}

			// The first elongation is the reference one. Its record is followed by a
			// length-prefixed graph image that is stored on the bolt, so index 0 has an extra read
			// that the others lack.
			var numElongations = reader.ReadInt32();
			for (var i = 0; i < numElongations; i++)
			{
				Elongation elongation;
				if (i == 0)
				{
					// Reference elongation has the reference graph
					elongation = ReadElongation(i, gain, delay, range, reader);
					var bitmapLength = reader.ReadInt32();
					var stream = reader.BaseStream;
					// The length is checked against the bytes left in the stream, so a length of
					// 5000 with 1200 bytes remaining throws. A corrupt value therefore cannot
					// cause a negative or oversized read.
					if (bitmapLength < 0 || bitmapLength > stream.Length - stream.Position)
					{
						throw new Exception("Invalid reference graph length");
					}

					var bitmap = reader.ReadBytes(bitmapLength);
					bolt.AddReferenceGraph(bitmap);
				}
				else
				{
					elongation = ReadElongation(i, gain, delay, range, reader);
				}

				bolt.Elongations.Add(elongation);
			}
		}
		/// <summary>
		/// Reads one measurement record. Gain, delay and range come from the owning bolt, and index
		/// is the elongation's position in the bolt's list.
		/// </summary>
		private Elongation ReadElongation(int index, double gain, double delay, double range, BinaryReader reader)
		{
			var header = reader.ReadInt32();
			if (header != 0x43420003)
			{
				throw new System.Exception();
			}

			var version = reader.ReadInt32();
			// Elongation records accept versions up to 3, one higher than FileVersion.
			if (version > 3)
			{
				throw new System.Exception();
			}

			// The date is stored as a 64-bit DateTime tick count.
			var dateTime = new DateTime(reader.ReadInt64());
			var minPeak = reader.ReadDouble();
			var maxPeak = reader.ReadDouble();
			var graph = reader.ReadBytes(GraphPoints);
			var pulseCalibrationIsValid = reader.ReadBoolean();
			var hasValidMeasurement = true;
			// Records up to version 2 have no validity flag and count as valid. Version 3 stores
			// one more boolean, which must be read to stay aligned.
			if (version == 2)
			{
				hasValidMeasurement = true;
			}
			else if (version > 2)
			{
				hasValidMeasurement = reader.ReadBoolean();
			}

			var elongation = new Elongation(index, minPeak, maxPeak, graph, gain, delay, range, 0, new Point(0, 0), null, null);
			elongation.Date = dateTime;
			return elongation;
		}
	}
}
