// Stand-in for the Windows Script Host COM library (Interop.IWshRuntimeLibrary), which no registry
// serves and which needs COM: CreateShortcut reads TargetPath and WorkingDirectory from the .lnk
// file itself (the MS-SHLLINK binary format: LinkInfo's local base path and the StringData); a missing
// file gives empty fields, as CreateShortcut does for a link not yet saved.
using System.Text;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// Only TargetPath and WorkingDirectory, both read-only; the WSH IWshShortcut also has settable
    /// Arguments, Description, IconLocation and more, and a Save method.
    /// </summary>
    public interface IWshShortcut
    {
        string TargetPath { get; }
        string WorkingDirectory { get; }
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink) => new ShellLink(pathLink);
    }

    internal class ShellLink : IWshShortcut
    {
        private const int HasTargetIdList = 0x1, HasLinkInfo = 0x2, HasName = 0x4, HasRelativePath = 0x8,
            HasWorkingDir = 0x10, IsUnicode = 0x80;

        public string TargetPath { get; } = "";
        public string WorkingDirectory { get; } = "";

        public ShellLink(string path)
        {
            if (!File.Exists(path)) return;
            byte[] data = File.ReadAllBytes(path);
            int flags = BitConverter.ToInt32(data, 20);
            int pos = BitConverter.ToInt32(data, 0);
            if ((flags & HasTargetIdList) != 0)
            {
                pos += 2 + BitConverter.ToUInt16(data, pos);
            }
            if ((flags & HasLinkInfo) != 0)
            {
                int headerSize = BitConverter.ToInt32(data, pos + 4);
                int basePath = BitConverter.ToInt32(data, pos + 16);
                int suffix = BitConverter.ToInt32(data, pos + 24);
                TargetPath = headerSize >= 0x24
                    ? ReadZ(data, pos + BitConverter.ToInt32(data, pos + 28), true) + ReadZ(data, pos + BitConverter.ToInt32(data, pos + 32), true)
                    : ReadZ(data, pos + basePath, false) + ReadZ(data, pos + suffix, false);
                pos += BitConverter.ToInt32(data, pos);
            }
            bool unicode = (flags & IsUnicode) != 0;
            string relativePath = null;
            foreach (int flag in new[] { HasName, HasRelativePath, HasWorkingDir })
            {
                if ((flags & flag) == 0) continue;
                int count = BitConverter.ToUInt16(data, pos);
                int bytes = unicode ? count * 2 : count;
                string value = (unicode ? Encoding.Unicode : Encoding.Default).GetString(data, pos + 2, bytes);
                pos += 2 + bytes;
                if (flag == HasRelativePath) relativePath = value;
                if (flag == HasWorkingDir) WorkingDirectory = value;
            }
            if (TargetPath.Length == 0 && relativePath != null)
            {
                TargetPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), relativePath));
            }
        }

        private static string ReadZ(byte[] data, int offset, bool unicode)
        {
            int end = offset;
            if (unicode)
            {
                while (end + 1 < data.Length && (data[end] != 0 || data[end + 1] != 0)) end += 2;
                return Encoding.Unicode.GetString(data, offset, end - offset);
            }
            while (end < data.Length && data[end] != 0) end++;
            return Encoding.Default.GetString(data, offset, end - offset);
        }
    }
}
