using PriroLio.Models;
using System.Diagnostics;

namespace PriroLio.Services
{
    public class BuildVersion
    {
        /// <summary>
        /// Returns an empty string on any failure, so callers must accept a blank version text.
        /// </summary>
        public string GetBuildVersionText(bool inDocker, string environment)
        {
            string fullVersion = string.Empty;
            try
            {
                // Environment.ProcessPath can be null, which makes this throw and falls through to
                // the empty result.
                FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(Environment.ProcessPath);
                string version = fileVersion.FileVersion;
                string? fullPath = Environment.ProcessPath;
                string fileBuildPart = fileVersion.FileBuildPart.ToString();
                // Substring needs at least five digits in FileBuildPart; shorter build numbers
                // throw and the method returns the empty result.
                int month = Convert.ToInt32(fileBuildPart.Substring(2, 3));
                int year = Convert.ToInt32(fileBuildPart.Substring(0, 2));
                DateTime firstDayOfYear = Convert.ToDateTime("1/1/" + year.ToString());

                // The local last-write time converts to UTC with the offset of its own date.
                DateTime dateTime = System.IO.File.GetLastWriteTime(fullPath);
                DateTime universalTime = dateTime.ToUniversalTime();
                // The date part comes from the UTC write time and the time part from the local
                // time converted to UTC, and the sum is shown in Pacific time.
                // FindSystemTimeZoneById uses the Windows zone id, so it throws where that id is
                // unknown.
                DateTime pacificBuildTime = TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime((System.IO.File.GetLastWriteTimeUtc(fullPath)).ToShortDateString()) + new TimeSpan(0, universalTime.Hour, universalTime.Minute, universalTime.Second, universalTime.Millisecond),
                                                                   TimeZoneInfo.FindSystemTimeZoneById("Pacific Standard Time"));
                fullVersion = pacificBuildTime.ToString("yyyy/MM/dd HH:mm:ss");
                fullVersion = Environment.NewLine + Environment.NewLine + "Api version: " + version + "     Build Date: " + fullVersion;

                string SystemEnv = Environment.NewLine + Environment.NewLine + "System: Native installation, ";
                if (inDocker)
                {
                    SystemEnv = Environment.NewLine + Environment.NewLine + "System: Composed installation, ";
                }

                fullVersion = fullVersion + SystemEnv + " " + environment + " environment.";
            }
            catch { }

            return fullVersion;
        }

        /// <summary>
        /// Returns "version|date" on success and "|" on any failure, so a split on '|' always
        /// yields two fields.
        /// </summary>
        public string GetBuildVersionData()
        {
            try
            {
                FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(Environment.ProcessPath);
                string version = fileVersion.FileVersion;
                string? fullPath = Environment.ProcessPath;
                string fileBuildPart = fileVersion.FileBuildPart.ToString();
                int month = Convert.ToInt32(fileBuildPart.Substring(2, 3));
                int year = Convert.ToInt32(fileBuildPart.Substring(0, 2));
                DateTime firstDayOfYear = Convert.ToDateTime("1/1/" + year.ToString());

                DateTime dateTime = System.IO.File.GetLastWriteTime(fullPath);
                DateTime universalTime = dateTime.ToUniversalTime();
                DateTime pacificBuildTime = TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime((System.IO.File.GetLastWriteTimeUtc(fullPath)).ToShortDateString()) + new TimeSpan(0, universalTime.Hour, universalTime.Minute, universalTime.Second, universalTime.Millisecond),
                                                                   TimeZoneInfo.FindSystemTimeZoneById("Pacific Standard Time"));
                // The literal T inside the format string gives, for example, 2024/05/01T13:45:00.
                string buildDate = pacificBuildTime.ToString("yyyy/MM/ddTHH:mm:ss");

                return version + "|" + buildDate;
            }
            catch { }

            return string.Empty + "|" + string.Empty;
        }
    }
}
