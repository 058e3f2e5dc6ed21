/*
 * Pins the characterization, flash and blending behaviour of the service on the sample case from
 * TestHost.OpenSample, whose first assay is Brent and second Arab Light. Each test opens its own
 * service, so a change made by one call is only seen by later calls in the same test. The expected
 * numbers are traced from the sample's cut data: interpolated sulfur and distillation after
 * characterization, and yield-weighted averages for blends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.UI.Infrastructure;
using Xunit;

namespace BelneLia.TorroRex.ServiceHostWrapper.Tests
{
    public class CharacterizationTests
    {
        [Fact]
        public void CharacterizeSelectedAssaysFillsMissingCutValuesAndRecordsTheUser()
        {
            var service = TestHost.OpenSample(out var caseId, out _);
            var ids = service.GetAllAssayInCase(caseId);
            // Before characterization the characterized tab string is empty, so the later equality
            // shows that characterizing created it.
            Assert.Equal("", service.GetAssayCharacterizedInputTabString(caseId, "Brent"));
            // Only Brent is in the list, so Arab Light must stay Normal.
            service.CharacterizeAssay(caseId, new List<Guid> { ids[0] }, true);

            var brent = service.GetAssaySummary(caseId, ids[0]);
            // The user recorded is the one in the user JSON that TestHost passes to Initialize;
            // InitializeTests reads it back as "Test User".
            Assert.Equal(("Characterized", "Test User"), (brent.Status, brent.CharacterizedBy));
            Assert.Equal("Normal", service.GetAssaySummary(caseId, ids[1]).Status);
            Assert.EndsWith("characterized by CharacterMatchCut", service.GetAssayStatusMessage(caseId, ids[0]));
            // Sulfur is missing in Diesel (mid 265 C): between Naphtha (105 C, 0.02) and Residue (525 C, 1.1).
            var table = service.GetAssayCharacterizedInputTable(caseId, ids[0]);
            // The interpolation is linear in cut mid temperature: 0.02 + (265 - 105) / (525 - 105)
            // * (1.1 - 0.02) = 0.02 + 0.38095 * 1.08, which gives 0.4314 to four decimals. Row 4
            // is the sulfur row, as in the raw input table.
            Assert.Equal(new[] { "Sulfur (wt%)", "0.02", "0.4314", "1.1" }, table.Rows[4].RowData);
            Assert.Equal(table.ToString(), service.GetAssayCharacterizedInputTabString(caseId, "Brent"));

            var validation = service.GetAssayCharacterizedValidationTable(caseId, ids[0]);
            // A validation row holds property, cut, the blank original value and the filled value,
            // so only values the characterization supplied appear here.
            Assert.Contains(validation.Rows, r => r.RowData.SequenceEqual(new[] { "Sulfur (wt%)", "Diesel", "", "0.4314" }));
            Assert.Equal(validation.ToString(), service.GetAssayCharacterizedValidationTabString(caseId, "Brent"));
            var distillation = service.GetAssayCharacterizedDistillationTable(caseId, ids[0]);
            // 50 percent lies between 25% at 180 C and 60% at 350 C, so 180 + (50 - 25) / 35 * 170
            // = 301.4286.
            Assert.Contains(distillation.Rows, r => r.RowData.SequenceEqual(new[] { "50", "301.4286" }));
            Assert.Equal(distillation.ToString(), service.GetAssayCharacterizedDistillationTabString(caseId, "Brent"));
            Assert.Equal(service.GetAssayCharacterizedPureComponentTable(caseId, ids[0]).ToString(), service.GetAssayCharacterizedPureComponentTabString(caseId, "Brent"));
            // Arab Light was not characterized, so its pure component tab string stays empty.
            Assert.Equal("", service.GetAssayCharacterizedPureComponentTabString(caseId, "Arab Light"));
        }

        [Fact]
        public void CharacterizeByNameGivesStatusAndSelection()
        {
            var service = TestHost.OpenSample(out var caseId, out _);
            // Characterizing one assay by name returns text that starts with that assay's name and
            // its new status.
            Assert.StartsWith("Arab Light: Characterized", service.CharacterizeAssay(caseId, "CharacterMatchWholeCrude", "Arab Light"));
            // The first assay (Brent) was not named, so it is still Normal.
            Assert.Equal("Normal", service.GetAssaySummary(caseId, service.GetAllAssayInCase(caseId)[0]).Status);
            // The list form gives one "name:status" pair per assay, joined by semicolons in the
            // order given.
            Assert.Equal("Brent:Characterized;Arab Light:Characterized", service.CharacterizeAssay(caseId, "CharacterMatchWholeCrude", new List<string> { "Brent", "Arab Light" }));
            // An unknown case id, or an assay name that is not in the case, gives an empty string
            // and no exception.
            Assert.Equal("", service.CharacterizeAssay(Guid.NewGuid(), "CharacterMatchWholeCrude", "Brent"));
            Assert.Equal("", service.CharacterizeAssay(caseId, "CharacterMatchWholeCrude", "Maya"));
        }

        [Fact]
        public void FlashTakesTheLightEndsOffAndRestorePutsThemBack()
        {
            var service = TestHost.OpenSample(out var caseId, out _);
            var brent = service.GetAllAssayInCase(caseId)[0];
            // Flashing is only offered after the assay has been characterized.
            Assert.False(service.CanDoFlashAssay(caseId, brent));
            service.CharacterizeAssay(caseId, new List<Guid> { brent }, false);
            Assert.True(service.CanDoFlashAssay(caseId, brent));

            service.DoFlashAssay(caseId, brent);
            var flash = service.GetFlashAssayData(caseId, brent);
            // Flashing takes off 2 wt%, listed as propane and butane, which leaves one row in the
            // pure component table.
            Assert.Equal((true, 2.0), (flash.IsFlashed, flash.FlashedFraction));
            Assert.Equal(new[] { "Propane", "Butane" }, flash.Components);
            Assert.Single(service.GetAssayPureComponentTable(caseId, brent).Rows);
            Assert.StartsWith("Brent\tFlashed: True\t2 wt%", service.GetFlashAssayString(caseId, "Brent"));

            // Restoring clears the flash, so the table is back to three rows and the string shows
            // 0 wt%.
            service.RestoreFlashData(caseId, brent);
            Assert.False(service.GetFlashAssayData(caseId, brent).IsFlashed);
            Assert.Equal(3, service.GetAssayPureComponentTable(caseId, brent).Rows.Count);
            Assert.StartsWith("Brent\tFlashed: False\t0 wt%", service.GetFlashAssayString(caseId, "Brent"));
            // An assay that was never flashed gives an empty flash string.
            Assert.Equal("", service.GetFlashAssayString(caseId, "Arab Light"));
        }

        [Fact]
        public void BlendsAreFractionWeightedAveragesOnWeightOrVolumeBasis()
        {
            var service = TestHost.OpenSample(out var caseId, out _);
            var ids = service.GetAllAssayInCase(caseId);
            // Fractions 1 and 3 are normalised to 0.25 and 0.75. The reply is JSON whose Message
            // holds the new assay's name.
            var result = service.GenerateBlendingAssay(caseId, new Dictionary<Guid, double> { { ids[0], 1 }, { ids[1], 3 } }, true, "Mix");
            Assert.StartsWith("{\"IsSuccess\":true,\"Message\":[\"Mix\"]", result);
            var blend = service.GetAssayVMIDByAssayName("Mix");
            // The blend joins the case as a third assay.
            Assert.Equal(3, service.GetAllAssayInCase(caseId).Count);
            // Naphtha sulfur: Brent yields 25 wt% at 0.02, Arab Light 20 wt% at 0.05; weights 1:3.
            var expected = (0.25 * 25 * 0.02 + 0.75 * 20 * 0.05) / (0.25 * 25 + 0.75 * 20);
            // Each property is weighted by fraction times cut yield, not by fraction alone: (0.125
            // + 0.75) / (6.25 + 15) = 0.875 / 21.25, which rounds to 0.0412.
            Assert.Equal(Math.Round(expected, 4).ToString(System.Globalization.CultureInfo.InvariantCulture), service.GetAssayInputTable(caseId, blend).Rows[4].RowData[1]);
            // The blend reaches 180 C at 0.25 * 25 + 0.75 * 20 = 21.25 percent, the same weighting
            // applied to the two naphtha yields.
            Assert.Equal(new[] { "21.25", "180" }, service.GetAssayDistillationTable(caseId, blend).Rows[2].RowData);

            // Updating the blend with Brent alone, on the other basis, leaves Brent's naphtha
            // sulfur of 0.02 unchanged.
            service.UpdateBlendingAssay(caseId, blend, new Dictionary<Guid, double> { { ids[0], 1 } }, false, "Mix");
            Assert.Equal("0.02", service.GetAssayInputTable(caseId, blend).Rows[4].RowData[1]);
            // An unknown case gives a fixed failure reply. The exact text is pinned here,
            // including IsSuccess written as a quoted string.
            Assert.Equal("{\"IsSuccess\":\"false\",\"Message\":\"No AAM Case\"}", service.GenerateBlendingAssay(Guid.NewGuid(), new Dictionary<Guid, double>(), true, "x"));
        }
    }
}
