/*
 * Turns a list of LogInfoUpload results into CSV text and writes it as one file in the folder
 * given to the constructor. GenerateCSV builds the whole text in memory and only then opens the
 * file. Line flattens each result into fields, using Quote for the reference text. Failures are
 * passed to EventListener, if one is set, rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Lorrator.Library.DataEntities.Messages.Database;
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.Library.Helpers;
using Lorrator.MODTCPLibrary.Interfaces.Messages;
using Lorrator.StatusLibrary;

namespace Lorrator.UploadLibrary
{
    /// <summary>
    /// Writes a batch of results as one CSV file in the upload folder.
    /// </summary>
    public class UploadResults
    {
        /// <summary>
        /// Column order must match the order of fields built in Line; the alarm columns follow the
        /// HardwareAlarm.HardwareType values in their declared order.
        /// </summary>
        private const string Header = "Identifier,Reference,Time (UTC),TestNumber,Count1,Count2,Count3,Count4,Count5,Count6,Count7,Count8,RH,Temperature,CountAlarm,WaterAlarm,TemperatureAlarm,BatteryAlarm";

        private readonly string path;

        public UploadResults(string path)
        {
            this.path = path;
        }

        public IEventListener EventListener { get; set; }

        /// <summary>
        /// The file is named defaultFilenameEntry + id + ".csv", e.g. "SRV-00042-{guid}.csv". An
        /// existing file of that name is replaced only when overwrite is set; any failure is
        /// reported through EventListener and nothing is thrown.
        /// </summary>
        public void GenerateCSV(Guid id, List<LogInfoUpload> results, string defaultFilenameEntry, bool overwrite)
        {
            string fileName = Path.Combine(path, string.Format("{0}{1}.csv", defaultFilenameEntry, id));
            try
            {
                var text = new StringBuilder();
                text.AppendLine(Header);
                // A null list still gives a file holding only the header line.
                foreach (LogInfoUpload result in results ?? new List<LogInfoUpload>())
                {
                    text.AppendLine(Line(result));
                }

                // Because the text is complete before the file is opened, a formatting failure
                // creates no file. With overwrite off, CreateNew fails on an existing file, and
                // that failure goes to EventListener. UTF8Encoding(false) writes no byte-order
                // mark.
                using (var stream = new FileStream(fileName, overwrite ? FileMode.Create : FileMode.CreateNew))
                using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
                {
                    writer.Write(text.ToString());
                }
            }
            catch (Exception e)
            {
                EventListener?.ProcessError(new EventErrorMessage
                {
                    Text = string.Format("Unable to write results file {0}: {1}", fileName, e.Message),
                    Exception = e
                });
            }
        }

        /// <summary>
        /// Missing counts, readings and alarms are left as empty fields.
        /// </summary>
        private static string Line(LogInfoUpload result)
        {
            var fields = new List<string>
            {
                result.Identifier.ToString(CultureInfo.InvariantCulture),
                Quote(result.Reference),
                TimestampHelper.Convert(result.TimeStamp).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
            };

            LogInfo info = result.LogInfo;
            fields.Add(info == null ? "" : info.TestNumber.ToString(CultureInfo.InvariantCulture));
            for (int c = 0; c < 8; c++)
            {
                // There are always eight count fields; a null LogInfo or a shorter Count array
                // leaves the missing ones empty, so the columns stay aligned.
                fields.Add(info?.Count != null && c < info.Count.Length ? info.Count[c].ToString(CultureInfo.InvariantCulture) : "");
            }
            // Invariant culture keeps '.' as the decimal point, so 23.45 is written as 23.45, not
            // 23,45, which would split the field.
            fields.Add(info?.RHValue?.ToString(CultureInfo.InvariantCulture) ?? "");
            fields.Add(info?.TemperatureValue?.ToString(CultureInfo.InvariantCulture) ?? "");

            foreach (HardwareAlarm.HardwareType hardware in Enum.GetValues(typeof(HardwareAlarm.HardwareType)))
            {
                // If a hardware type appears twice, LastOrDefault picks the later entry.
                HardwareAlarm alarm = result.AlarmList?.LastOrDefault(a => a != null && a.Hardware == hardware);
                fields.Add(alarm == null ? "" : alarm.Alarm.ToString());
            }

            return string.Join(",", fields);
        }

        private static string Quote(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            // A field holding a comma, quote or line break is wrapped in quotes with inner quotes
            // doubled, so a"b becomes "a""b".
            return text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
        }
    }
}
