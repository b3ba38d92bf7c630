// Stands in for Telerik Documents: shared by the format providers, splits a paragraph's runs at its line breaks.
using System.Collections.Generic;
using Telerik.Windows.Documents.Fixed.Model.Editing;

namespace Telerik.Windows.Documents.Fixed.FormatProviders
{
    internal static class Layout
    {
        internal static List<List<Run>> SplitLines(List<Run> runs)
        {
            List<List<Run>> lines = new List<List<Run>> { new List<Run>() };
            foreach (Run run in runs)
            {
                if (run.Text == null)
                    lines.Add(new List<Run>());
                else
                    lines[lines.Count - 1].Add(run);
            }
            return lines;
        }
    }
}
