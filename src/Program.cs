/*
 * Reads a JSON file of game entries from the roaming application data folder and recursively
 * deletes two per-game working folders under the temp path for each entry. Main walks the
 * top-level properties of the JSON object in order. It re-parses each property's value as an
 * object and takes that object's second property value as the game name for the folder paths.
 * Deletion errors are ignored, so one failure doesn't stop the rest.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BackgroundDelete
{
    class Program
    {
        /// <summary>
        /// Sums the sizes of d's own files, then recurses into each subdirectory and adds its
        /// total; an empty tree gives 0.
        /// </summary>
        public static long DirSize(DirectoryInfo d)
        {
            long Size = 0;

            // Add file sizes.
            FileInfo[] fis = d.GetFiles();
            foreach (FileInfo fi in fis)
            {
                Size += fi.Length;
            }

            // Add subdirectory sizes.
            DirectoryInfo[] dis = d.GetDirectories();
            foreach (DirectoryInfo di in dis)
            {
                Size += DirSize(di);
            }

            return Size;
        }

        static void Main(string[] args)
        {
            string data = "";
            string appFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string tempFolder = Path.GetTempPath() + "\\FenviDex";
            using (StreamReader sr = new StreamReader(appFolder + @"\Voxpop Games\storage\unpackingCredentials.json"))
            {
                data = "";
                while (!sr.EndOfStream)
                {
                    // ReadLine drops line breaks, so lines are joined directly, which JSON
                    // tolerates between tokens.
                    data += sr.ReadLine();
                }
                JToken jt;
                // jt is the first top-level property, and jt.First is its value.
                jt = JObject.Parse(data).First;

                JObject firstGame = JObject.Parse(jt.First.ToString());
                // The name is the second property's value, e.g. {"id":1,"name":"X"} gives "X".
                string gameName = firstGame.First.Next.First.ToString();

                string gameTempFolder = tempFolder + "\\" + gameName + "_temp_folder\\";
                string gameRepackerFolder = tempFolder + "\\" + gameName + "_repacker_folder\\";

                // Each delete has its own try, so a missing or locked folder doesn't skip the
                // other folder or the later games.
                try
                {
                    Directory.Delete(gameTempFolder, true);
                }
                catch (Exception)
                {

                }
                try
                {
                    Directory.Delete(gameRepackerFolder, true);
                }
                catch (Exception)
                {

                }

                // Next steps to the following sibling property and yields null after the last one,
                // ending the loop.
                while ((jt = jt.Next) != null)
                {
                    JObject game = JObject.Parse(jt.First.ToString());
                    gameName = game.First.Next.First.ToString();
                    gameTempFolder = tempFolder + "\\" + gameName + "_temp_folder\\";
                    gameRepackerFolder = tempFolder + "\\" + gameName + "_repacker_folder\\";

                    try
                    {
                        Directory.Delete(gameTempFolder, true);
                    }
                    catch (Exception)
                    {

                    }
                    try
                    {
                        Directory.Delete(gameRepackerFolder, true);
                    }
                    catch (Exception)
                    {

                    }
                }
            }

            // The exit code is 0 whether or not any folder was deleted.
            Environment.Exit(0);
        }
    }
}
