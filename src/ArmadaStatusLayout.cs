/*
 * Checks and holds a status-message layout of at most two zones, and turns status items into
 * fixed-width text fields for a 72-column display. The constructor rejects a layout with too many
 * zones, an unknown zone index or too many rows, then keeps it for RowCounts and ColumnWidths. The
 * static GetStatusReport works on any layout passed to it. It walks each zone's cells row by row,
 * matches each cell to a status item through the layout item's ItemIndex, pads or cuts the text to
 * the zone's column width, and tags it with a running cell number.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;

namespace Agilent.SS.Host.Compact
{
    public class ArmadaStatusLayout
    {
        //The status message fields are print to 12 lines (10pt Courier New), 72 columns.
        private const int STATUS_MESSAGE_FIED_COLUMN = 72;   //Fiex to 72 columns.

        /// <summary>
        /// Stays null when the constructor receives a null layout; both properties then return
        /// empty arrays.
        /// </summary>
        private Api.StatusLayout _layout = null;

        public string ApplicationId {
            get ;
            private set ;
        }

        /// <summary>
        /// One entry per zone, in the order the layout lists its zones.
        /// </summary>
        public int[] RowCounts
        {
            get
            {
                List<int> rowCounts = new List<int>();

                if(_layout != null)
                {
                    foreach(Api.LayoutZone zone in _layout.LayoutZones)
                    {
                        rowCounts.Add(zone.RowCount);
                    }
                }

                return rowCounts.ToArray();
            }
        }

        public int[] ColumnWidths
        {
            get
            {
                List<int> columnWidths = new List<int>();

                if (_layout != null)
                {
                    // The widest zone's column count sets every entry, so zones of 2 and 3 columns
                    // give [24, 24, 24].
                    int maxColumn = _layout.LayoutZones.Select(item=>item.ColumnCount).Max();
                    for ( int i=0; i<maxColumn; i++ )
                    {
                        columnWidths.Add(STATUS_MESSAGE_FIED_COLUMN / maxColumn);
                    }
                }

                return columnWidths.ToArray();
            }
        }
        /// <summary>
        /// Returns (field index, text) pairs. With fullReport false, cells without a matching
        /// status item are left out; otherwise they appear with empty text.
        /// </summary>
        public static IEnumerable<Tuple<int, string>> GetStatusReport(Api.StatusLayout layout, IEnumerable<Api.StatusItem> statusItems, bool fullReport)
        {
            List<Tuple<int, string>> report = new List<Tuple<int, string>>();

            if(layout == null)
            {
                return report;
            }

            // Counts every cell across all zones, row by row, so numbers continue from one zone to
            // the next: a 2x2 zone 0 uses 0 to 3 and zone 1 starts at 4.
            int fieldIndex = 0;
            foreach(Api.LayoutZone zone in layout.LayoutZones)
            {
                int eachColumnWidth = STATUS_MESSAGE_FIED_COLUMN/zone.ColumnCount;
                var layoutitems = zone.LayoutItems;
                for ( int i=0; i<zone.RowCount; i++ )
                {
                    for ( int j=0; j<zone.ColumnCount; j++ )
                    {
                        // A column without an entry in ColumnMargins gets 3 leading spaces; the
                        // first entry whose Item1 equals the column wins.
                        int defaultMargin = 3;
                        foreach(Tuple<int, int>margin in zone.ColumnMargins)
                        {
                            if(margin.Item1==j)
                            {
                                defaultMargin = margin.Item2;
                                break;
                            }
                        }

                        Api.StatusLayoutItem layoutItem = null;
                        foreach(Api.StatusLayoutItem item in layoutitems)
                        {
                            if(item.RowIndex==i&&item.ColumnIndex==j)
                            {
                                layoutItem = item;
                                break;
                            }
                        } 
                        
                        // A cell without a layout item, or whose ItemIndex matches no status item,
                        // keeps a null statusItem and so gets empty text.
                        Api.StatusItem statusItem = null;
                        if(layoutItem !=null)
                        {
                            //Find the Status item
                            foreach(Api.StatusItem item in statusItems)
                            {
                                if(item.Index==layoutItem.ItemIndex)
                                {
                                    statusItem=item;
                                    break;
                                }
                            }
                        } 

                        string displayedText = string.Empty;
                        if(statusItem!=null)
                        {
                            displayedText = statusItem.DisplayedText;
                            StringBuilder tempText = new StringBuilder(statusItem.DisplayedText);
                            // With width 36, margin 3 and a 10-character text, remainLength is 23:
                            // the field becomes 3 spaces, the text, then 23 spaces, 36 in all.
                            int remainLength = eachColumnWidth-defaultMargin-displayedText.Length;
                            tempText = tempText.Insert(0, " ", defaultMargin);
                            if(remainLength>0)
                            {
                                tempText = tempText.Append(' ', remainLength); 
                            }
                            else
                            {
                                // A 40-character text with margin 3 is 43 long after the insert;
                                // remainLength is -7, so 7 characters from index 36 are cut. When
                                // remainLength is 0 nothing is removed.
                                tempText = tempText.Remove(eachColumnWidth, Math.Abs(remainLength));
                            }
                            displayedText = tempText.ToString();
                        }
                        if(fullReport || statusItem!=null)
                        {
                            report.Add(new Tuple<int, string>(fieldIndex, displayedText));
                        }
                        fieldIndex++; 
                    }
                }
                
            }
            return report;
        }
        public ArmadaStatusLayout(string appId, Api.StatusLayout layout )
        {
            if (layout == null) 
            {
                return;
            }

            this._layout = layout;

            int totalNumRow = 0;
            int zoneCount = layout.LayoutZones.Count();
            if ( zoneCount > 2 )
            {
                throw new ArgumentOutOfRangeException(string.Format("Status layout. The number of zones: {0}.  The range is 0 to 2.",zoneCount))  ;
            }

            foreach(Api.LayoutZone zone in this._layout.LayoutZones)
            { 
                //Bug 44039 : Top-Right 
                if (zone.Index == 0)
                {
                    // Zone 0 allows up to 11 rows and zone 1 up to 9; any other zone index throws.
                    if ( zone.RowCount > 11 )
                    {
                        throw new ArgumentOutOfRangeException(  
                            string.Format("Status layout zone 0.  The number of rows: {0}.  The range is 0 to 11.", zone.RowCount)) ;
                    }
                }
                else if (zone.Index == 1)
                { //Bottom
                    if (zone.RowCount > 9)
                    {
                        throw new ArgumentOutOfRangeException(
                            string.Format("Status layout zone 1.  The number of rows: {0}.  The range is 0 to 9.", zone.RowCount));
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException(
                            string.Format("Status layout.  The zone index: {0}.  The range is 0 to 1.", zone.Index));   
                }

                totalNumRow += zone.RowCount;
            }

            // The total is checked after each zone passes its own limit, so zones of 8 and 4 rows
            // are refused even though each is in range.
            if (totalNumRow > 11)
            {
                throw new ArgumentOutOfRangeException(
                            string.Format("Status layout.  The total number of rows: {0}.  The range is 0 to 11.", totalNumRow));
            }
            // Set only when every check passes; a null layout leaves it null.
            this.ApplicationId = appId;
            this._layout = layout; 
        }
    }
}
