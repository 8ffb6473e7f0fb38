#pragma warning disable CS0108
namespace Zalsabex.Client.Models
{
    using Zendazo;
    using QuameRio;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    
    public static partial class brooexposure_VirtualZenvenexAlbumBrowserGeneric {
        
        /// <summary>
        /// Builds list sections as runs of consecutive loaded items with the same show year. For
        /// example, years 2001, 2001, 1999, 2001 give sections 2001×2, 1999×1, 2001×1. Items
        /// without a date make unlabelled runs of their own, so the sections cover every loaded
        /// row. An unlabelled leading section covers offset rows.
        /// </summary>
        public static IDataSource method_get_sections(VirtualZenvenexAlbumBrowserGeneric browser, int offset) {
            var dynamicList = new ListDataSource<DynamicListSection>();
            
            if (offset > 0)
                dynamicList.Add(new DynamicListSection { Label = "", ShortLabel = "", ItemCount = offset });
            
            // Add sections for each year group
            if (browser._loadedItems != null && browser._loadedItems.Count > 0) {
                var performanceDates = new List<(int Index, string Year)>();
                
                for (int i = 0; i < browser._loadedItems.Count; i++) {
                    var item = browser._loadedItems[i];
                    string dateStr = item.ShowPerformanceDate != null ? item.ShowPerformanceDate.Year.ToString() : "";
                    performanceDates.Add((i, dateStr));
                }
                
                // Group into year sections
                if (performanceDates.Count > 0) {
                    string currentYear = performanceDates[0].Year;
                    int yearCount = 0;
                    
                    for (int i = 0; i < performanceDates.Count; i++) {
                        string dateYear = performanceDates[i].Year;
                        
                        if (dateYear == currentYear) {
                            yearCount++;
                        } else {
                            dynamicList.Add(new DynamicListSection { 
                                Label = currentYear, 
                                ShortLabel = " " + currentYear, 
                                ItemCount = yearCount 
                            });
                            currentYear = dateYear;
                            yearCount = 1;
                        }
                    }
                    
                    // Add final group
                    dynamicList.Add(new DynamicListSection { 
                        Label = currentYear, 
                        ShortLabel = " " + currentYear, 
                        ItemCount = yearCount 
                    });
                }
            }

            // Add trailer to finish off list
            int remainingCount = (browser.Count) - (browser._loadedItems?.Count ?? 0);
            // Covers the placeholder row (Count minus loaded items) with an unlabelled trailing
            // section.
            if (remainingCount > 0)
                dynamicList.Add(new DynamicListSection { Label = "", ShortLabel = "", ItemCount = remainingCount });

            return dynamicList;
        }
    }
}
