/*
 * Tests how ArmadaStatusLayout checks a StatusLayout's zones and turns status items into text for
 * each cell. The Layout helper builds zones from triples of index, row count and column count. The
 * first test probes which zone sets are accepted; the second traces item texts into numbered
 * cells.
 */
using System;
using System.Linq;
using Agilent.SS.Api;
using Agilent.SS.Host.Compact;
using Xunit;

namespace HostMain.Tests
{
    public class StatusLayoutTests
    {
        private static StatusLayout Layout(params int[][] zones)
        {
            StatusLayout layout = new StatusLayout();
            foreach (int[] zone in zones)
                layout.LayoutZones.Add(new LayoutZone { Index = zone[0], RowCount = zone[1], ColumnCount = zone[2] });
            return layout;
        }

        [Fact]
        public void ZonesAreLimitedByIndexAndRows()
        {
            Assert.Equal(new[] { 11, 0 }, new ArmadaStatusLayout("app", Layout(new[] { 0, 11, 1 }, new[] { 1, 0, 1 })).RowCounts);
            Assert.Equal(new[] { 24, 24, 24 }, new ArmadaStatusLayout("app", Layout(new[] { 0, 2, 3 }, new[] { 1, 9, 2 })).ColumnWidths);
            // A total of 11 rows across the zones is accepted, but 12 is refused, whether in one
            // zone or split 3 and 9. A lone zone with index 1 or 2, or a repeated index 1, is
            // refused as well.
            Assert.Throws<ArgumentOutOfRangeException>(() => new ArmadaStatusLayout("app", Layout(new[] { 0, 12, 1 })));
            Assert.Throws<ArgumentOutOfRangeException>(() => new ArmadaStatusLayout("app", Layout(new[] { 1, 10, 1 })));
            Assert.Throws<ArgumentOutOfRangeException>(() => new ArmadaStatusLayout("app", Layout(new[] { 0, 3, 1 }, new[] { 1, 9, 1 })));
            Assert.Throws<ArgumentOutOfRangeException>(() => new ArmadaStatusLayout("app", Layout(new[] { 2, 1, 1 })));
            Assert.Throws<ArgumentOutOfRangeException>(() => new ArmadaStatusLayout("app", Layout(new[] { 0, 1, 1 }, new[] { 1, 1, 1 }, new[] { 1, 1, 1 })));
        }

        [Fact]
        public void ReportPadsAndCutsTextsToTheirColumnsAndNumbersEveryCell()
        {
            // Cells are numbered across zones in order. Zone 0's two columns are cells 0 and 1 and
            // zone 1's three are cells 2 to 4, so item 7 lands in cell 1 and item 8 in cell 4.
            StatusLayout layout = Layout(new[] { 0, 1, 2 }, new[] { 1, 1, 3 });
            layout.LayoutZones[0].ColumnMargins.Add(Tuple.Create(1, 0));
            layout.LayoutZones[0].LayoutItems.Add(new StatusLayoutItem { RowIndex = 0, ColumnIndex = 1, ItemIndex = 7 });
            layout.LayoutZones[1].LayoutItems.Add(new StatusLayoutItem { RowIndex = 0, ColumnIndex = 2, ItemIndex = 8 });
            StatusItem[] items = { new StatusItem(7, new string('x', 40)), new StatusItem(8, "short") };

            // With false, only cells that hold an item are reported. The 40-character text is cut
            // to 36, and "short" is padded to 24 characters with three leading spaces.
            var report = ArmadaStatusLayout.GetStatusReport(layout, items, false).ToList();
            Assert.Equal(new[] { 1, 4 }, report.Select(r => r.Item1));
            Assert.Equal(new string('x', 36), report[0].Item2);
            Assert.Equal("   short" + new string(' ', 16), report[1].Item2);

            // With true, the empty cells 0, 2 and 3 are reported too, as empty strings.
            Assert.Equal(new[] { "", "", "" }, ArmadaStatusLayout.GetStatusReport(layout, items, true)
                .Where(r => r.Item1 == 0 || r.Item1 == 2 || r.Item1 == 3).Select(r => r.Item2));
        }
    }
}
