/*
 * Checks how a scanned QR code's flat field list becomes a QrCodeContainer, and how the
 * exit-project prompt answers. Fields builds a 17-entry list in the order the container reads it
 * by position. Scan round-trips that list through JSON, the same way the scanned text is parsed.
 * Each test changes one entry, or the number of entries, before asserting on the container.
 */
using System;
using System.Globalization;
using System.Linq;
using ElneRa.Core.Models;
using ElneRa.Projects.ViewModels;
using Newtonsoft.Json;
using Prism.Services.Dialogs;
using Xunit;

namespace ElneRa.Tests
{
    public class ProjectsTests
    {
        /// <summary>
        /// Index 5 holds the slash-separated group path and index 8 the tag count. Index 12 holds
        /// the nominal bolt length, and indexes 14 and 16 hold the pretension limit and linear
        /// factor read back by the first test. The tags parameter lets a test override only the
        /// count.
        /// </summary>
        private static string[] Fields(string tags = "12") => new[]
        {
            "1", "T-07", "120", "3MW", "A", "Tower/Flange 2/Inner", "Inner", "96", tags,
            "M36", "10.9", "HV", "430", "400", "510", "380", "2500"
        };

        /// <summary>
        /// As QrCodeHandlerService.ParseCode reads the scanned text.
        /// </summary>
        private static QrCodeContainer Scan(string[] fields) =>
            new QrCodeContainer(JsonConvert.DeserializeObject<QrCodeFlatContainer>(
                JsonConvert.SerializeObject(new { MetaData = fields })));

        [Fact]
        public void ScannedCodeGivesGroupPathTagsAndLimits()
        {
            var code = Scan(Fields());

            Assert.True(code.IsComplete());
            // "Tower/Flange 2/Inner" comes back as three path parts split on '/', and the space
            // inside "Flange 2" is kept.
            Assert.Equal(new[] { "Tower", "Flange 2", "Inner" }, code.Path.ToArray());
            Assert.Equal(12, code.Number_of_Tags);
            Assert.Equal(430, code.Nom_Bolt_Length_mm);
            Assert.Equal(510f, code.Bolt_kN_max_pretension);
            Assert.Equal(2500f, code.Bolt_liniar_relationship_kN_mm);
        }

        [Fact]
        public void DecimalsAreReadWithAPointOnAMachineSetToDecimalCommas()
        {
            var culture = CultureInfo.CurrentCulture;
            // Under de-DE the decimal separator is a comma, so a culture-dependent parse would
            // misread "512.5". The field has to be read with a fixed point separator.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var fields = Fields();
                fields[14] = "512.5";

                Assert.Equal(512.5f, Scan(fields).Bolt_kN_max_pretension);
            }
            finally
            {
                // Restored in finally so later tests on this thread keep their culture even when
                // the assert fails.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void CodeWithoutTagsIsNotRecognized()
        {
            // A tag count of 0 still parses, but IsComplete then reports the code as unusable.
            Assert.False(Scan(Fields(tags: "0")).IsComplete());
        }

        [Fact]
        public void CodeWithMissingFieldsIsRefused()
        {
            // Dropping the last field leaves 16 entries, and building the container from them is
            // expected to throw ArgumentException.
            Assert.Throws<ArgumentException>(() => Scan(Fields().Take(16).ToArray()));
        }

        [Fact]
        public void ExitPromptLeavesOnlyOnLeave()
        {
            var prompt = new ExitProjectViewModel();
            var results = new System.Collections.Generic.List<ButtonResult>();
            // Only the ButtonResult of each close request is kept, in firing order. The assert
            // therefore checks both which result each command gives and that each command fires
            // exactly once.
            prompt.RequestClose += r => results.Add(r.Result);

            prompt.LeaveCommand.Execute();
            prompt.CancelCommand.Execute();

            Assert.Equal(new[] { ButtonResult.OK, ButtonResult.Cancel }, results);
        }
    }
}
