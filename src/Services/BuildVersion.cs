/*
 * Describes the running executable from its file version and its last write time shown in Pacific
 * time, either as multi-line text naming the installation kind and the environment, or as a
 * version|date pair. Both methods return an empty result instead of throwing when any step fails,
 * including the time zone lookup.
 */
using PriroLio.Models;
using System.Diagnostics;

namespace PriroLio.Services
{
    public class BuildVersion
    {
        public string GetBuildVersionText(bool inDocker, string environment)
        {
            string fullVersion = string.Empty;
            try
            {
                // The build number's digits are split by position, so a build number with fewer
                // than five digits makes Substring throw and the method returns an empty string.
                FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(Environment.ProcessPath);
                string version = fileVersion.FileVersion;
                string? fullPath = Environment.ProcessPath;
                string fileBuildPart = fileVersion.FileBuildPart.ToString();
                int month = Convert.ToInt32(fileBuildPart.Substring(2, 3));
                int year = Convert.ToInt32(fileBuildPart.Substring(0, 2));
                DateTime firstDayOfYear = Convert.ToDateTime("1/1/" + year.ToString());

                // The UTC write time is shown in Pacific time. FindSystemTimeZoneById uses the
                // Windows zone id, so it throws where that id is unknown.
                DateTime pacificBuildTime = TimeZoneInfo.ConvertTimeFromUtc(System.IO.File.GetLastWriteTimeUtc(fullPath),
                                                                   TimeZoneInfo.FindSystemTimeZoneById("Pacific Standard Time"));
                fullVersion = pacificBuildTime.ToString("yyyy/MM/dd HH:mm:ss");
                fullVersion = Environment.NewLine + Environment.NewLine + "Api version: " + version + "     Build Date: " + fullVersion;

                string SystemEnv = Environment.NewLine + Environment.NewLine + "System: Native installation, ";
                // Only the installation label depends on inDocker, and it is followed by a space
                // and the environment name.
                if (inDocker)
                {
                    SystemEnv = Environment.NewLine + Environment.NewLine + "System: Composed installation, ";
                }

                fullVersion = fullVersion + SystemEnv + " " + environment + " environment.";
            }
            catch { }

            // Empty if any step through the time conversion threw.
            return fullVersion;
        }

        public string GetBuildVersionData()
        {
            try
            {
                FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(Environment.ProcessPath);
                string version = fileVersion.FileVersion;
                string? fullPath = Environment.ProcessPath;
                string fileBuildPart = fileVersion.FileBuildPart.ToString();
                // This uses the same positional parsing as the text method, so a short build
                // number leads to the fallback below.
                int month = Convert.ToInt32(fileBuildPart.Substring(2, 3));
                int year = Convert.ToInt32(fileBuildPart.Substring(0, 2));
                DateTime firstDayOfYear = Convert.ToDateTime("1/1/" + year.ToString());

                DateTime pacificBuildTime = TimeZoneInfo.ConvertTimeFromUtc(System.IO.File.GetLastWriteTimeUtc(fullPath),
                                                                   TimeZoneInfo.FindSystemTimeZoneById("Pacific Standard Time"));
                // The T is a literal separator, unlike the spaced form used in the text.
                string buildDate = pacificBuildTime.ToString("yyyy/MM/ddTHH:mm:ss");

                return version + "|" + buildDate;
            }
            catch { }

            // A lone separator, so a caller splitting on the pipe still gets two empty parts.
            return string.Empty + "|" + string.Empty;
        }
    }
}
