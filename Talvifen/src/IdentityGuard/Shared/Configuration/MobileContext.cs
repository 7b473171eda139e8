/*
 * Holds the app-wide display colors, image factory, file paths, help items and the user's state,
 * and stores that state on disk. SaveState serializes State to JSON, encrypts it through
 * SecureStorage inside WriteSecure into a temporary file, and then copies that file over
 * StateFilePath. LoadState reverses this through ReadSecure and deserializes the result. LoadState
 * returns the state instead of assigning it, so a caller must set State before SaveState has
 * anything to write. StateFilePath must be set before either call, and one static lock serializes
 * file access across all instances.
 */
namespace Talvifen.IdentityGuard.Shared.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;

    using Talvifen.Locale;

    using Extensions;
    using Graphics;
    using Model;
    using Security;
    using Serialization;
    using Utils;
    using Drawing = System.Drawing;

    using System.Text;
    using Talvifen.IdentityGuard.Shared.Help;

    public class MobileContext
    {
        /// <summary>
        /// Static, so every MobileContext shares one lock. C# lock is reentrant on the same thread,
        /// so WriteSecure can take it again while SaveState already holds it.
        /// </summary>
        private static readonly object _sync = new Object();

        internal UserState State { get; set; }

        /// <summary>
        /// The assembly passed here only feeds ImageFactory; LoadHelp reads from the executing
        /// assembly instead.
        /// </summary>
        public MobileContext(Assembly assembly)
        {
            ImageFactory = new ImageFactory(assembly);

            ForeColor = Drawing.Color.FloralWhite;
            BackColor = Drawing.Color.FromArgb(115, 110, 124);
            InputForeColor = Drawing.Color.Black;
            InputBackColor = Drawing.Color.White;

            RowBackColor = Drawing.Color.White;
            RowForeColor = Drawing.Color.Black;
            RowSelectedBackColor = Drawing.Color.CornflowerBlue;

            HeaderColorNormal = "#dd0000".FromHexColor();
            HeaderColorDark = UIUtils.GetDarkerColor(HeaderColorNormal, -0.2f);
            HeaderColorMedium = UIUtils.GetLighterColor(HeaderColorNormal, 0.2f);
            HeaderColorLight = UIUtils.GetLighterColor(HeaderColorNormal, 0.3f);
            HeaderColorLight = HeaderColorNormal;
            HeaderColorMedium = HeaderColorNormal;
            HeaderColorDark = Drawing.Color.Black;

            // Internet access starts disabled and must be switched on by a caller.
            AllowInternet = false;
        }

        public ImageFactory ImageFactory { get; private set; }
        public Drawing.Color BackColor { get; private set; }
        public Drawing.Color HeaderColorNormal { get; private set; }
        public Drawing.Color HeaderColorDark { get; private set; }
        public Drawing.Color HeaderColorMedium { get; private set; }
        public Drawing.Color HeaderColorLight { get; private set; }
        public Drawing.Color ForeColor { get; private set; }
        public Drawing.Color InputBackColor { get; private set; }
        public Drawing.Color InputForeColor { get; private set; }
        public Drawing.Color RowBackColor { get; private set; }
        public Drawing.Color RowForeColor { get; private set; }
        public Drawing.Color RowSelectedBackColor { get; private set; }

        public List<HelpItem> Help { get; set; }

        public String StateFilePath { get; set; }
        public String DataPath { get; set; }
        public bool AllowInternet { get; set; }

        public bool SaveState()
        {
            lock (_sync)
            {
                // Nothing has been assigned to save yet, for example because a caller has not
                // stored the result of LoadState. This is reported by returning false rather than
                // by throwing.
                if (State == null)
                {
                    return false;
                }

                string tempFilePath = null;

                try
                {
                    string json = JsonParser.Serialize<UserState>(State);

                    // GetTempFileName creates an empty file, which matters because File.OpenWrite
                    // in WriteSecure does not truncate. The encrypted bytes therefore make up the
                    // whole file, and StateFilePath stays untouched if serialization or encryption
                    // throws.
                    tempFilePath = Path.GetTempFileName();
                    WriteSecure(json, tempFilePath);

                    // Overwrite is allowed so each save replaces the previous state file.
                    File.Copy(tempFilePath, StateFilePath, true);
                    File.Delete(tempFilePath);

                    var fInfo = new FileInfo(StateFilePath);
                    fInfo.Attributes |= FileAttributes.Hidden;

                    return true;
                }
                catch (Exception)
                {
                    // A failure in any step, including the copy, the delete or the attribute
                    // change, ends here. The temp file is removed on a best-effort basis and the
                    // method returns false.
                    if (tempFilePath != null)
                    {
                        try
                        {
                            File.Delete(tempFilePath);
                        }
                        catch (Exception)
                        {
                            // forget it
                        }
                    }
                }
                return false;
            }
        }

        public UserState LoadState()
        {
            try
            {
                // If decryption or Deserialize throws, or Deserialize returns null, the
                // dereference below throws and the catch returns null instead.
                string json = ReadSecure();

                var state = JsonParser.Deserialize<UserState>(json);
                // Gives callers a non-null Identities list, which UnlockApp counts and iterates.
                if (state.Identities == null)
                {
                    state.Identities = new List<Identity>();
                }

                return state;
            }
            catch (Exception)
            {
                // swallow whatever exception that happened - we don't care about it
                return null;
            }
        }

        private void WriteSecure(string input)
        {
            WriteSecure(input, StateFilePath);
        }

        /// <summary>
        /// Encodes the text as UTF-8, encrypts it and writes the raw bytes from position 0.
        /// OpenWrite keeps any longer old content past the new bytes, so the path passed in should
        /// be a fresh file.
        /// </summary>
        private void WriteSecure(string input, string path)
        {
            lock (_sync)
            {
                using (var fs = File.OpenWrite(path))
                {
                    fs.Position = 0;
                    byte[] rawJson = Encoding.UTF8.GetBytes(input);
                    byte[] encrypted = SecureStorage.Encrypt(rawJson);
                    using (var writer = new BinaryWriter(fs))
                    {
                        writer.Write(encrypted);
                        writer.Flush();
                    }
                }
            }
        }

        private string ReadSecure()
        {
            lock (_sync)
            {
                // The byte count comes from FileInfo.Length, read once here, and the whole file is
                // read into a single buffer of that size.
                var fileInfo = new FileInfo(StateFilePath);
                using (var fs = File.OpenRead(StateFilePath))
                {
                    fs.Position = 0;
                    using (var reader = new BinaryReader(fs))
                    {
                        var buffer = new byte[fileInfo.Length];
                        reader.Read(buffer, 0, (int)fileInfo.Length);

                        // A zero-length file skips decryption and yields an empty string, which
                        // LoadState then fails to turn into a state.
                        if (buffer.Length == 0)
                        {
                            return "";
                        }

                        byte[] encrypted = SecureStorage.Decrypt(buffer);
                        return Encoding.UTF8.GetString(encrypted, 0, encrypted.Length);
                    }
                }
            }
        }

        public void LoadHelp()
        {
            var assembly = Assembly.GetExecutingAssembly();

            // The resource name is the assembly's simple name followed by
            // .Resources.Help.help.json. If that resource is not embedded,
            // GetManifestResourceStream returns null and the StreamReader constructor throws.
            var helpResource = "{0}.Resources.Help.help.json".FormatWith(assembly.GetName().Name);

            using (var stream = new StreamReader(assembly.GetManifestResourceStream(helpResource)))
            {
                Help = HelpItem.FromJson(stream.ReadToEnd());
            }
        }
    }
}
