using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VelbeRa.Fennofen.Dto
{
    /// <summary>
    /// Helpers that turn picker selections into display text.
    /// </summary>
    public class Converters
    {
        /// <summary>
        /// Example: groups {A:[x,y]}, others [z], name "Other" gives "A: x, y · Other: z"; with no
        /// groups, just "z".
        /// </summary>
        public static string ConvertToMultipickerSelectedView(Dictionary<string, List<string>> groupedItems, List<string> otherItems, string othersgroupName)
        {
            string selectedView;
            var stringBuider = new StringBuilder();
            //Check if any item has group
            if (groupedItems.Count > 0)
            {
                //Now print elements grouped by its group if any
                var i = 0;
                foreach (var element in groupedItems)
                {
                    // The separator goes before every group but the first, so the text never
                    // starts with " · ".
                    if ((i) > 0) { stringBuider.Append(" · "); }

                    i++;
                    stringBuider.AppendFormat("{0}: ", element.Key);
                    stringBuider.Append(string.Join(", ", element.Value));
                }
                //In the end put elements without group
                if (otherItems.Any())
                {
                    // Ungrouped items follow the groups and get the given name as their label.
                    stringBuider.Append(" · ");
                    stringBuider.AppendFormat("{0}: ", othersgroupName);
                    stringBuider.Append(string.Join(", ", otherItems));
                }

                selectedView = stringBuider.ToString();
            }
            else
            {
                //No groups, simply concatenate all in one string
                selectedView = string.Join(", ", otherItems);
            }

            return selectedView;
        }
    }
}
