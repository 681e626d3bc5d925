using System;
using System.IO;

namespace LocalizationResxPatcher {
    class Patcher {
        private const string FindString        = "SchemaVersion = \"1.0\"";
        private const string ReplaceString     = "SchemaVersion = \"2.0\"";
        private const string FindString2        = "SchemaVersion=\"1.0\"";
        private const string ReplaceString2     = "SchemaVersion=\"2.0\"";


        [STAThread]
        static void Main(string[] args) {
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            Patcher p = new Patcher();
            p.Run(args);
        }
        public void Run(string[] args) {
            string sDirectory;
            if (args.Length > 0)
                sDirectory = args[0];
            else {
                Console.WriteLine("Processing all project files in the current directory");
                sDirectory = Directory.GetCurrentDirectory();
            }
            DirectoryInfo d = new DirectoryInfo(sDirectory);
            // A missing directory ends the run silently, without printing "Done."
            if(!d.Exists)
                return;
            ProcessDirectoryFiles(d);
            Console.WriteLine("Done.");
        }

        private void ProcessProj(string file) {
            Console.Write("{0}\t", Path.GetFileName(file));
            try {
                string fileContents = string.Empty;
                System.Text.Encoding encoding;
                using (StreamReader textReader = new StreamReader(file, new System.Text.UTF8Encoding(false))) {
                    fileContents = textReader.ReadToEnd();
                    // CurrentEncoding is read after ReadToEnd because only then does it reflect
                    // any byte order mark found, so the file is written back in the encoding it
                    // was read in.
                    encoding = textReader.CurrentEncoding;
                }
                // Only if the spaced form changes nothing is the compact form tried, so a file
                // holding both forms gets only its spaced occurrences replaced.
                string fileContents2 = fileContents.Replace(FindString, ReplaceString);
                if (fileContents2 == fileContents)
                    fileContents2 = fileContents.Replace(FindString2, ReplaceString2);
                if (fileContents2 != fileContents) {
                    FileAttributes attributes = File.GetAttributes(file);
                    // Read-only files are unlocked so the writer can open them; otherwise opening
                    // throws and the file is reported as failed.
                    if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        File.SetAttributes(file, attributes & ~FileAttributes.ReadOnly);


                    using (TextWriter textWriter = new StreamWriter(file, false, encoding)) {
                        textWriter.Write(fileContents2);
                    }
                    Console.WriteLine("Patched.");
                }
                else
                    Console.WriteLine("Skipped.");
            }
            catch {
                Console.WriteLine("Failed!");
            }
        }

        private void ProcessDirectoryFiles(DirectoryInfo dir) {

            foreach (FileInfo projectFile in dir.GetFiles("*.csproj")) {
                ProcessProj(projectFile.FullName);
            }
            foreach (DirectoryInfo d in dir.GetDirectories()) {
                ProcessDirectoryFiles(d);
            }
        }
    }
}
