/*
 * Turns a CompleteProtocol into a document listing each stimulator channel and its pulse groups,
 * and saves it as PDF or plain text. A caller sets ExportFormat, FileName and Protocol, optionally
 * lowers Channels, and calls Export, which checks those settings before PerformExport builds a
 * Telerik RadFixedDocument through RadFixedDocumentEditor. Each channel gets a summary table of
 * pulse type, group count and total run time, then one two-column settings table per pulse group.
 * The private helpers compute durations in milliseconds, and MillisecondsToTimeString turns them
 * into the displayed text.
 */
using System;
using System.IO;
using System.Linq;
using OBRAZO.DataModels;
using Telerik.Windows.Documents.Fixed.FormatProviders.Pdf;
using Telerik.Windows.Documents.Fixed.FormatProviders.Text;
using Telerik.Windows.Documents.Fixed.Model;
using Telerik.Windows.Documents.Fixed.Model.Editing;
using Telerik.Windows.Documents.Fixed.Model.Editing.Tables;


namespace MyoPULSE32.ProtocolExport
{
    public class ExportToTextOrPdf
    {
        /// <summary>
        /// Unknown is the first member and so the default value, which makes Export refuse an
        /// instance whose format was never set.
        /// </summary>
        public enum ExportTypes
        {
            Unknown,
            Text,
            PDF
        }
        public ExportTypes ExportFormat { get; set; }

        public string Name
        {
            get;
            set;
        }

        public DateTime CreatedDate
        {
            get;
            set;
        }

        public CompleteProtocol Protocol
        {
            get;
            set;
        }

        /// <summary>
        /// Caps how many entries of Protocol.Protocols are exported through Take; a value above the
        /// list length exports every entry, and 0 exports none, leaving only the title.
        /// </summary>
        public int Channels { get; set; } = OBRAZO.Constants.STIMULATOR_CHANNELS;

        public string FileName
        {
            get; set;
        }


        /// <summary>
        /// Checks run in the order format, file name, protocol, and the first failure throws before
        /// any document work. FileName must be non-null because Length is read directly; only an
        /// empty string gets the ArgumentException.
        /// </summary>
        public void Export()
        {
            if (ExportFormat == ExportTypes.Unknown)
                throw new ArgumentException("ExportFormat should be either PDF or Text");
            if (FileName.Length == 0)
                throw new ArgumentException("FileName cannot be empty");
            if (Protocol == null)
                throw new ArgumentException("Missing Protocol");

            PerformExport();
        }



        /// <summary>
        /// Builds the whole document in memory and writes the file once at the end, so an exception
        /// while building means this call writes nothing.
        /// </summary>
        private void PerformExport()
        {
            RadFixedDocument document = new RadFixedDocument();

            document.DocumentInfo.Author = "";
            document.DocumentInfo.Title = "";
            document.DocumentInfo.Description = "";
            using (RadFixedDocumentEditor editor = new RadFixedDocumentEditor(document))
            {
                // Paragraph and character properties on the editor carry over to later inserts, so
                // the title is centered at size 40 and later code resets what it needs.
                editor.ParagraphProperties.SpacingBefore = 10;
                editor.ParagraphProperties.HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Center;
                editor.InsertParagraph();
                editor.CharacterProperties.FontSize = 40;
                editor.InsertRun("Stimulator Protocol");
                editor.InsertParagraph();

                // Channels are counted only so that a page break goes before every channel after
                // the first, putting each channel on its own page.
                int currentChannel = 0;
                foreach (ChannelData2 data in Protocol.Protocols.Take(Channels))
                {
                    currentChannel++;
                    if ( currentChannel >1)
                    {
                        editor.InsertLineBreak();
                        editor.InsertPageBreak();
                    }
                    // Reset to Left because the centered alignment set for the title would
                    // otherwise still apply.
                    editor.ParagraphProperties.HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Left;
                    editor.InsertParagraph();

                    editor.CharacterProperties.FontSize = 20;
                    // Channel is zero-based in the data and shown one-based, so Channel 0 prints
                    // as Channel 1.
                    editor.InsertRun($"Channel {data.Channel + 1}");
                    editor.InsertParagraph();
                    editor.InsertParagraph();
                    Table table = new();
                    TableRow tr1 = table.Rows.AddTableRow();
                    TableCell td1 = tr1.Cells.AddTableCell();
                    // Each row is a label cell with preferred width 240 followed by a value cell,
                    // which keeps labels in one aligned column; the group tables below use the
                    // same pattern.
                    td1.PreferredWidth = 240;
                    var p = td1.Blocks.AddBlock();
                    p.InsertText("Type:");
                    p = tr1.Cells.AddTableCell().Blocks.AddBlock();
                    // A pulse type outside these four cases leaves the value cell empty.
                    switch (data.Info.PulseType)
                    {
                        case StimulatorPulseType.UnknownPulse:
                            p.InsertText("Unknown Pulse");
                            break;
                        case StimulatorPulseType.SinglePulse:
                            p.InsertText("Single Pulse");
                            break;
                        case StimulatorPulseType.ContinousPulse:
                            p.InsertText("Continous Pulse");
                            break;
                        case StimulatorPulseType.TrainPulse:
                            p.InsertText("Train Pulse");
                            break;
                    }
                    TableRow tr2 = table.Rows.AddTableRow();
                    TableCell td2 = tr2.Cells.AddTableCell();
                    td2.PreferredWidth = 240;
                    p = td2.Blocks.AddBlock();
                    p.InsertText("Groups:");
                    p = tr2.Cells.AddTableCell().Blocks.AddBlock();
                    p.InsertText($"{data.PulseGroupCount}");

                    TableRow tr3 = table.Rows.AddTableRow();
                    TableCell td3 = tr3.Cells.AddTableCell();
                    td3.PreferredWidth = 240;
                    p = td3.Blocks.AddBlock();
                    p.InsertText("Total time:");
                    p = tr3.Cells.AddTableCell().Blocks.AddBlock();
                    // Total time sums only the first PulseGroupCount entries of PulseGroup2, while
                    // the group tables below iterate every entry of PulseGroup2.
                    p.InsertText(MillisecondsToTimeString(AlternativeCalculateTotalRunningTime(data)));

                    editor.InsertTable(table);

                    int count = 0;
                    // The first group follows the summary table after two empty paragraphs; each
                    // later group starts on a new page.
                    foreach (PulseGroup2? pulseGroup2 in data.PulseGroup2)
                    {
                        count++;
                        if (count == 1)
                        {
                            editor.InsertParagraph();
                            editor.InsertParagraph();
                        }
                        else
                        {
                            editor.InsertPageBreak();
                        }
                        editor.CharacterProperties.FontSize = 18;
                        editor.InsertRun($"Group {count}");
                        editor.InsertParagraph();
                        editor.InsertParagraph();
                        Table group_table = new();

                        TableRow tr = group_table.Rows.AddTableRow();

                        Block p4;
                        var td = tr.Cells.AddTableCell();
                        p4 = td.Blocks.AddBlock();
                        td.PreferredWidth = 240;
                        p4.InsertText("Pulse shape:");
                        p4 = tr.Cells.AddTableCell().Blocks.AddBlock();
                        // A shape outside these three cases leaves the value cell empty.
                        switch (pulseGroup2.SimplePulseShape)
                        {
                            case PulseShape.Bipolar:
                                p4.InsertText("Bipolar");
                                break;
                            case PulseShape.PositiveMonopolar:
                                p4.InsertText("Positive Monopolar");
                                break;
                            case PulseShape.NegativeMonopolar:
                                p4.InsertText("Negative Monopolar");
                                break;
                        }
                        TableRow tr2a = group_table.Rows.AddTableRow();
                        var td2a = tr2a.Cells.AddTableCell();
                        td2a.PreferredWidth = 240;
                        p4 = td2a.Blocks.AddBlock();
                        p4.InsertText("Pulse voltage:");
                        p4 = tr2a.Cells.AddTableCell().Blocks.AddBlock();
                        // N1 prints one decimal digit with the current culture's separators, so
                        // 12.345 becomes 12.3 in an English culture.
                        p4.InsertText($"{pulseGroup2.SimplePulseVoltage:N1} V");

                        TableRow tr3a = group_table.Rows.AddTableRow();
                        var td3a = tr3a.Cells.AddTableCell();
                        td3a.PreferredWidth = 240;
                        p4 = td3a.Blocks.AddBlock();
                        p4.InsertText("Pulse width:");
                        p4 = tr3a.Cells.AddTableCell().Blocks.AddBlock();
                        p4.InsertText($"{pulseGroup2.SimpleHighPulseTime:N1} ms");

                        TableRow tr4 = group_table.Rows.AddTableRow();
                        var td4 = tr4.Cells.AddTableCell();
                        td4.PreferredWidth = 240;
                        p4 = td4.Blocks.AddBlock();
                        p4.InsertText("Pulse interval:");
                        p4 = tr4.Cells.AddTableCell().Blocks.AddBlock();
                        p4.InsertText($"{pulseGroup2.SimpleLowPulseTime:N1} ms");

                        TableRow tr5 = group_table.Rows.AddTableRow();
                        var td5 = tr5.Cells.AddTableCell();
                        td5.PreferredWidth = 240;
                        p4 = td5.Blocks.AddBlock();
                        p4.InsertText("Pulse frequency:");
                        p4 = tr5.Cells.AddTableCell().Blocks.AddBlock();
                        p4.InsertText($"{CalculateFrequency(pulseGroup2):N1} Hz");

                        // A single cell holding a space acts as a spacer row, and single-cell rows
                        // with text such as Train pulses act as section headings inside the table.
                        TableRow tr6 = group_table.Rows.AddTableRow();
                        var td6 = tr6.Cells.AddTableCell();
                        td6.PreferredWidth = 240;
                        p4 = td6.Blocks.AddBlock();
                        p4.InsertText(" ");

                        tr6 = group_table.Rows.AddTableRow();
                        td6 = tr6.Cells.AddTableCell();
                        td6.PreferredWidth = 240;
                        p4 = td6.Blocks.AddBlock();
                        p4.InsertText("Train pulses");

                        var tr7 = group_table.Rows.AddTableRow();
                        var td7 = tr7.Cells.AddTableCell();
                        td7.PreferredWidth = 240;
                        p4 = td7.Blocks.AddBlock();
                        p4.InsertText("Pulse count in each train:");
                        p4 = tr7.Cells.AddTableCell().Blocks.AddBlock();
                        p4.InsertText($"{pulseGroup2.NumberOfPulsesInTrain}");

                        var tr8 = group_table.Rows.AddTableRow();
                        var td8 = tr8.Cells.AddTableCell();
                        td8.PreferredWidth = 240;
                        p4 = td8.Blocks.AddBlock();
                        p4.InsertText("Total train time:");
                        p4 = tr8.Cells.AddTableCell().Blocks.AddBlock();
                        p4.InsertText($"{CalculateTotalTrainTime(pulseGroup2):N1} ms");

                        var trpt = group_table.Rows.AddTableRow();
                        var tdpt = trpt.Cells.AddTableCell();
                        tdpt.PreferredWidth = 240;
                        var pt = tdpt.Blocks.AddBlock();
                        pt.InsertText("Pause between pulse trains:");
                        pt = trpt.Cells.AddTableCell().Blocks.AddBlock();
                        // Unlike the N1 rows, pause and delay values use default number
                        // formatting.
                        pt.InsertText($"{pulseGroup2.PulseTrainPause} ms");

                        var tr9 = group_table.Rows.AddTableRow();
                        var td9 = tr9.Cells.AddTableCell();
                        td9.PreferredWidth = 240;
                        p4 = td9.Blocks.AddBlock();
                        p4.InsertText(" ");

                        var tra = group_table.Rows.AddTableRow();
                        var tda = tra.Cells.AddTableCell();
                        tda.PreferredWidth = 240;
                        var pa = tda.Blocks.AddBlock();
                        pa.InsertText("Train group");

                        var tr5a = group_table.Rows.AddTableRow();
                        var td5a = tr5a.Cells.AddTableCell();
                        td5a.PreferredWidth = 240;
                        p4 = td5a.Blocks.AddBlock();
                        p4.InsertText("Pulse train(s) in group:");
                        p4 = tr5a.Cells.AddTableCell().Blocks.AddBlock();
                        p4.InsertText($"{pulseGroup2.NumberOfTrains}");
                        var tra1 = group_table.Rows.AddTableRow();
                        var tda1 = tra1.Cells.AddTableCell();
                        tda1.PreferredWidth = 240;
                        var pa1 = tda1.Blocks.AddBlock();
                        pa1.InsertText("Repeat group:");
                        pa1 = tra1.Cells.AddTableCell().Blocks.AddBlock();
                        pa1.InsertText($"{pulseGroup2.RepeatGroupOfTrains}");

                        var tr9a = group_table.Rows.AddTableRow();
                        var td9a = tr9a.Cells.AddTableCell();
                        td9a.PreferredWidth = 240;
                        var p9a = td9a.Blocks.AddBlock();
                        p9a.InsertText("Pause between train groups:");
                        p9a = tr9a.Cells.AddTableCell().Blocks.AddBlock();
                        p9a.InsertText($"{pulseGroup2.PauseBetweenTrainGroups} ms");

                        var trR = group_table.Rows.AddTableRow();
                        var tdR = trR.Cells.AddTableCell();
                        tdR.PreferredWidth = 240;
                        var p9R = tdR.Blocks.AddBlock();
                        p9R.InsertText("Calculated time:");
                        p9R = trR.Cells.AddTableCell().Blocks.AddBlock();
                        // Covers this group alone and leaves out PauseBeforeStartOfNextGroup,
                        // which only the channel total adds.
                        p9R.InsertText(MillisecondsToTimeString(AlternativeCalculateRunningTime(pulseGroup2)));


                        var tr9b = group_table.Rows.AddTableRow();
                        var td9b = tr9b.Cells.AddTableCell();
                        td9b.PreferredWidth = 240;
                        var p9b = td9b.Blocks.AddBlock();
                        p9b.InsertText("Pause before start of next group:");
                        p9b = tr9b.Cells.AddTableCell().Blocks.AddBlock();
                        p9b.InsertText($"{pulseGroup2.PauseBeforeStartOfNextGroup} ms");

                        var tr10 = group_table.Rows.AddTableRow();
                        var td10 = tr10.Cells.AddTableCell();
                        td10.PreferredWidth = 240;
                        p4 = td10.Blocks.AddBlock();
                        p4.InsertText(" ");

                        tr10 = group_table.Rows.AddTableRow();
                        td10 = tr10.Cells.AddTableCell();
                        td10.PreferredWidth = 240;
                        p4 = td10.Blocks.AddBlock();
                        p4.InsertText("Digital in settings");

                        var tr10a = group_table.Rows.AddTableRow();
                        var td10a = tr10a.Cells.AddTableCell();
                        td10a.PreferredWidth = 240;
                        var p10a = td10a.Blocks.AddBlock();
                        // Only 1 and 16 have their own text; every other value, including 0, is
                        // reported as a manual start.
                        switch (pulseGroup2.DigitalInputSelect)
                        {
                            case 1:
                                p10a.InsertText("Start channel when digital input is high");
                                break;
                            case 16:
                                p10a.InsertText("Start channel when digital input is low");
                                break;
                            default:
                                p10a.InsertText("Start channel manually");
                                break;
                        }

                        var trda = group_table.Rows.AddTableRow();
                        var tdda = trda.Cells.AddTableCell();
                        tdda.PreferredWidth = 240;
                        var pda = tdda.Blocks.AddBlock();
                        pda.InsertText("Delay before start:");
                        pda = trda.Cells.AddTableCell().Blocks.AddBlock();
                        pda.InsertText($"{pulseGroup2.TimerDelayDigitalInput} ms");

                        tr10 = group_table.Rows.AddTableRow();
                        td10 = tr10.Cells.AddTableCell();
                        td10.PreferredWidth = 240;
                        p4 = td10.Blocks.AddBlock();
                        p4.InsertText("Digital out settings");

                        tr10 = group_table.Rows.AddTableRow();
                        td10 = tr10.Cells.AddTableCell();
                        td10.PreferredWidth = 240;
                        p4 = td10.Blocks.AddBlock();
                        // Same mapping as the digital input: 1 and 16 select high and low, and any
                        // other value is reported as unused.
                        switch (pulseGroup2.DigitalOutputSelect)
                        {
                            case 1:
                                p4.InsertText("Set digital out to high after initial delay");
                                break;
                            case 16:
                                p4.InsertText("Set digital out to low after initial delay");
                                break;
                            default:
                                p4.InsertText("Digital out not used");
                                break;
                        }

                        var trtd = group_table.Rows.AddTableRow();
                        var tdtd = trtd.Cells.AddTableCell();
                        tdtd.PreferredWidth = 240;
                        var ptd = tdtd.Blocks.AddBlock();
                        ptd.InsertText("Initial delay:");
                        ptd = trtd.Cells.AddTableCell().Blocks.AddBlock();
                        ptd.InsertText($"{pulseGroup2.TimerDelayDigitalOutput} ms");

                        // Each group table is inserted inside the loop, so it follows that group's
                        // heading and precedes the next group's page break.
                        editor.InsertTable(group_table);

                    }
                }
            }
            // Export has already rejected Unknown, so one of these branches runs; both overwrite
            // an existing file at FileName.
            if (ExportFormat == ExportTypes.PDF)
            {
                PdfFormatProvider provider = new PdfFormatProvider();
                File.WriteAllBytes(FileName, provider.Export(document));
            }
            else if (ExportFormat == ExportTypes.Text)
            {
                TextFormatProvider provider = new TextFormatProvider();
                string exportedOutput = provider.Export(document);
                File.WriteAllText(FileName, exportedOutput);

            }


        }

        /// <summary>
        /// Adds the run time of each of the first PulseGroupCount groups plus the pause before each
        /// following group, but none after the last; PulseGroupCount must not exceed the entries in
        /// PulseGroup2. Example: high 1, low 9, 5 pulses, train pause 100, 3 trains, group pause
        /// 500, 2 repeats; one train is 41, and value goes 141, 423, 323, 823, 1646, 1146 ms.
        /// </summary>
        private double AlternativeCalculateTotalRunningTime(ChannelData2 protocol)
        {
            double totalTime = 0;
            int groupCount = protocol.PulseGroupCount;
            for (int i = 0; i < groupCount; i++)
            {
                var group = protocol.PulseGroup2[i];
                double value = ((group.SimpleHighPulseTime + group.SimpleLowPulseTime) * group.NumberOfPulsesInTrain) - group.SimpleLowPulseTime + group.PulseTrainPause;     // The time the first train takes
                value *= group.NumberOfTrains;      // Multiply by the number of trains
                value -= group.PulseTrainPause;     // Subtract the pause after the last train
                value += group.PauseBetweenTrainGroups;  // Add the pause between train groups
                value *= group.RepeatGroupOfTrains; // Multiply by the number of repeats in the group
                // With NumberOfTrains or RepeatGroupOfTrains at 0 the subtractions leave a
                // negative value; 0 trains gives 141 times 0 minus 100 = -100 after the train
                // step.
                value -= group.PauseBetweenTrainGroups; // Subtract the wait after the last repeat
                totalTime += value;
                if (i + 1 < groupCount)
                {
                    totalTime += group.PauseBeforeStartOfNextGroup;
                }
            }

            return totalTime;
        }
        /// <summary>
        /// Starts from one train and scales only when a count exceeds 1, adding the pauses between
        /// items instead of subtracting a trailing one. With the values above: 41, then 3 trains
        /// give 123 plus 2 pauses of 100 = 323, then 2 repeats give 646 plus 500 = 1146 ms. For
        /// counts of 1 or more this matches the per-group value in
        /// AlternativeCalculateTotalRunningTime.
        /// </summary>
        private double AlternativeCalculateRunningTime(PulseGroup2 g)
        {
            double result = ((g.SimpleHighPulseTime + g.SimpleLowPulseTime) * g.NumberOfPulsesInTrain) - g.SimpleLowPulseTime;
            if (g.NumberOfTrains > 1)
            {
                result *= g.NumberOfTrains;
                double pauses = (g.NumberOfTrains - 1) * g.PulseTrainPause;
                result += pauses;
            }
            if (g.RepeatGroupOfTrains > 1)
            {
                result *= g.RepeatGroupOfTrains;
                double pauses = (g.RepeatGroupOfTrains - 1) * g.PauseBetweenTrainGroups;
                result += pauses;
            }
            return result;
        }
        /// <summary>
        /// Drops the fraction of a second, then splits the rest into hours, minutes and seconds,
        /// showing hours and minutes only when nonzero. 3723500 ms gives 01:02:03, 125000 gives
        /// 02:05, 1146 gives 1 secs., and anything from -999 to 999 gives 0 secs.
        /// </summary>
        private String MillisecondsToTimeString(double ms)
        {
            string t = string.Empty;
            int sec = (int)(ms / 1000);
            int min = 0;
            int hour = 0;
            if (sec >= 60 * 60)
            {
                hour = sec / (60 * 60);
                sec %= 60 * 60;
            }
            if (sec >= 60)
            {
                min = sec / 60;
                sec %= 60;
            }
            if (hour > 0)
            {
                t = $"{hour:D2}:{min:D2}:{sec:D2}";
            }
            else if (min > 0)
            {
                t = $"{min:D2}:{sec:D2}";
            }
            else
            {
                t = $"{sec} secs.";
            }
            return t;
        }

        /// <summary>
        /// One high plus one low time is the period in milliseconds, and 1000 divided by it gives
        /// pulses per second; high 1 and low 9 give 100 Hz. The two times must not sum to zero.
        /// </summary>
        private double CalculateFrequency(PulseGroup2 g)
        {
            return 1000 / (g.SimpleHighPulseTime + g.SimpleLowPulseTime);
        }
        /// <summary>
        /// With high 1, low 9 and 5 pulses, this gives 10 times 5 minus 9 = 41 ms.
        /// </summary>
        private double CalculateTotalTrainTime(PulseGroup2 g)
        {
            // Calculate the total train time as  the time an impulse and its pause takes. The last pause is subtracted since there are no more impulses to deliver as the timer ends the impulse train.
            return ((g.SimpleHighPulseTime + g.SimpleLowPulseTime) * g.NumberOfPulsesInTrain) - g.SimpleLowPulseTime;
        }

    }
}
