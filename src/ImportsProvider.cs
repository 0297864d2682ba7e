/*
 * Builds the MEF composition container for the host and wraps lookups against it.
 * InitializeImports first applies any application updates staged under the Update folder into the
 * application path. It then gathers every *Application.dll below that path, removes excluded and
 * same-named assemblies, and loads each into an AssemblyCatalog before composing them into
 * Container. Each staged update folder is checked against its DEPLOYMENTFILELIST.TXT for names and
 * sizes, its .CF assemblies are renamed to .DLL, and the folder is swapped into the apps
 * directory. The Get* helpers return null or default when Container is unset and catch lookup
 * exceptions.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using Agilent.SS.Api;
using Agilent.SignalSolution.Platform.Common;
using System.ComponentModel.Composition;
using Agilent.SS.Application;

namespace Agilent.SS.Host.Compact
{
    public class ImportsProvider
    {
        /// <summary>
        /// The order matters: pending updates are moved into ApplicationPath before that same path
        /// is scanned, so assemblies from an update are the ones loaded.
        /// </summary>
        internal static void InitializeImports()
        {
            AggregateCatalog allAssemblies = new AggregateCatalog();
            // Without a file system service nothing is composed and Container keeps its previous
            // value, which is null on first use. Every Get* helper then returns null or default.
            FileSystemBase fileSystemService = (FileSystemBase)ServiceProvider.GetService<FileSystemBase>();
            if (fileSystemService == null)
                return;
            
            ///如果存在需更新数据，审核并更新；停止循环，避免多应用同时加载 载
            UpdatePendingApplication(fileSystemService.ApplicationPath);
            ///get assemblies file info，due to multi-process communication and deadlock,  
            ///MUST get catalog info from the process self, between process communication
            ///will lead to performance downgrade.
            List<string> assemblies = new List<string>();
            GetAssemblies(fileSystemService.ApplicationPath, assemblies);
            // RemoveDuplicates keeps the first path for each file name. GetAssemblies lists a
            // folder's own matches before those of its subfolders, so a copy higher in the tree
            // wins over a nested one.
            assemblies = RemoveDuplicates(assemblies);
            ///加载 Assemblies
            AssemblyCatalog assembly = null;
            foreach (string file in assemblies)
            {
                // Reset on each pass so that a file that fails to load is skipped rather than
                // adding the previous catalog a second time.
                assembly = null;
                try
                {
                    // Any load error is caught and ignored; that assembly simply adds no parts.
                    assembly = new AssemblyCatalog(file);
                }
                catch (Exception)
                { }
                
                if (assembly != null)
                allAssemblies.Catalogs.Add(assembly);
            }

            CompositionContainer container = new CompositionContainer(allAssemblies);
            var batch = new CompositionBatch();
            // Set all discovered exports to self
            container.Compose(batch);

            // Stored as ICompositionService; every lookup helper casts it back to
            // CompositionContainer.
            Container = container;
        }

        /// <summary>
        /// 获取应用的部署列表文件信息，文件名+文件大小
        /// </summary>
        /// <param name="fileFullname"></param>
        /// <param name="deployItemsInfo"></param>
        /// <returns></returns
        private static bool GetDeployFilesList(string fileFullname,
                                               ref Dictionary<string, int> deployItemsInfo)
        {
            // Parses a line-based list. The first line is TotalFileCount=N, followed by N pairs of
            // FileName= and FileSize= lines. For example, TotalFileCount=2, FileName=a.dll,
            // FileSize=100, FileName=b.txt, FileSize=20 yields {A.DLL:100, B.TXT:20}.
            if (!File.Exists(fileFullname))
            {
                return false;
            }

            // A null dictionary is replaced with a new one; an existing one is added to, and any
            // keys already in it count as duplicates.
            if (deployItemsInfo == null)
            {
                deployItemsInfo = new Dictionary<string, int>();
            }

            bool ret = true;
            int files = 0;
            try
            {
                using (StreamReader reader = new StreamReader(fileFullname))
                {
                    //read the first line, to get the total number of files.
                    string oneLine = reader.ReadLine();
                    int index = (oneLine == null) ? -1
                                                  : oneLine.IndexOf("TotalFileCount=");
                    if (index >= 0)
                    {
                        // The value is everything after the first '='. A non-numeric value throws
                        // FormatException and a value too large for int throws OverflowException,
                        // and the catches below turn both into false.
                        files = int.Parse(oneLine.Substring(oneLine.IndexOf("=") + 1));
                        // A count of zero or less fails, so an empty list never validates.
                        if (files > 0)
                        {
                            int scanFile = 0;
                            for (; scanFile < files; scanFile++)
                            {
                                string fileName = string.Empty;
                                int fileSize = 0;

                                // A missing line, where ReadLine returns null at end of file,
                                // gives index -1 and fails the list just like a wrongly named
                                // line.
                                oneLine = reader.ReadLine();
                                index = (oneLine == null) ? -1
                                                          : oneLine.IndexOf("FileName=");
                                if (index >= 0)
                                {
                                    fileName = oneLine.Substring(oneLine.IndexOf("=") + 1);
                                }
                                else
                                {
                                    ret = false;
                                    break;
                                }

                                oneLine = reader.ReadLine();
                                index = (oneLine == null) ? -1
                                                          : oneLine.IndexOf("FileSize=");
                                if (index >= 0)
                                {
                                    fileSize = int.Parse(oneLine.Substring(oneLine.IndexOf("=") + 1));
                                }
                                else
                                {
                                    ret = false;
                                    break;
                                }

                                // An entry with an empty name or a size of zero or less is skipped
                                // rather than failing. The dictionary can then hold fewer entries
                                // than TotalFileCount, and the count comparisons against the local
                                // files decide the outcome.
                                if (fileName != null && fileName.Length > 0 &&
                                   fileSize > 0)
                                {
                                    //don't allow same name, i.e. path name is different 
                                    // but file name are the same!
                                    int fileSizeInList;
                                    // Keys are upper-cased, so names that differ only in case are
                                    // duplicates, and any duplicate fails the whole list.
                                    if (deployItemsInfo.TryGetValue(fileName.ToUpper(), out fileSizeInList))
                                    {
                                        ret = false;
                                        break;
                                    }

                                    deployItemsInfo.Add(fileName.ToUpper(), fileSize);
                                }
                            }
                            if (files != scanFile)
                            {
                                ret = false;
                            }
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                    else
                    {
                        ret = false;
                    }
                }
            }
            catch (ArgumentException)
            {
                // Every exception, whether from parsing, I/O or anything else, maps to false. The
                // using block has already disposed the reader by the time a catch runs.
                ret = false;
            }
            catch (FormatException)
            {
                ret = false;
            }
            catch (OverflowException)
            {
                ret = false;
            }
            catch (FileNotFoundException)
            {
                ret = false;
            }
            catch (DirectoryNotFoundException)
            {
                ret = false;
            }
            catch (OutOfMemoryException)
            {
                ret = false;
            }
            catch (IOException)
            {
                ret = false;
            }
            catch (Exception)
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// 获取更新包升级数据的所有文件信息
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="deployFiles"></param>
        /// <returns></returns
        private static bool GetOneAppsLocalFiles(string dir, ref List<FileInfo> fileInfos)
        {
            // Recursively appends every file under dir, apart from the deployment list, to
            // fileInfos. It returns false for an empty, missing or null argument.
            if (String.IsNullOrEmpty(dir) || !Directory.Exists(dir) ||
                fileInfos == null)
            {
                return false;
            }

            bool ret = true;

            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(dir);
                // The filter below uses a case-sensitive IndexOf on the full path, so only the
                // exact upper-case list name is excluded.
                DirectoryInfo[] subDirs = directoryInfo.GetDirectories();
                //don't add the deployment file list, it's saved before installation
                var files = directoryInfo.GetFiles().Where(f =>
                                                   ((FileSystemInfo)f).FullName.IndexOf
                                                   ("DEPLOYMENTFILELIST.TXT") < 0);

                // A folder with no files other than the list and no subfolders returns false. The
                // loop below stops on false, so one empty subfolder anywhere fails the whole scan.
                if ((files == null || files.Count() == 0) && (subDirs == null || subDirs.Count() == 0))
                {
                    return false;
                }

                if (files != null && files.Count() > 0)
                {
                    fileInfos.AddRange(files);
                }

                foreach (DirectoryInfo subDir in subDirs)
                {
                    // The same fileInfos list is shared down the recursion, so files from every
                    // level end up in one flat list.
                    ret = GetOneAppsLocalFiles(((FileSystemInfo)subDir).FullName, ref fileInfos);
                    if (!ret)
                    {
                        break;
                    }
                }
            }
            catch (System.Security.SecurityException)
            {
                ret = false;
            }
            catch (ArgumentException)
            {
                ret = false;
            }
            catch (DirectoryNotFoundException)
            {
                ret = false;
            }
            catch (Exception)
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// 比较部署列表和更新应用包文件的大小
        /// </summary>
        /// <param name="localFiles"></param>
        /// <param name="deployList"></param>
        /// <returns></returns
        private static bool CheckDeployListWithLocalFiles(List<FileInfo> localFiles,
                                                          Dictionary<string, int> deployList)
        {
            // Both sides must be non-empty and the same size, and every local file name must map
            // to an equal size. Names are looked up upper-cased, as the list keys are stored.
            if (localFiles == null || deployList == null ||
               localFiles.Count != deployList.Count || localFiles.Count == 0)
            {
                return false;
            }

            bool ret = true;
            int passCount = 0;
            try
            {
                foreach (var f in localFiles)
                {
                    // Name is the bare file name, so files in different subfolders are matched by
                    // name alone. This is why the deployment list rejects duplicate names.
                    if (deployList.ContainsKey(((FileSystemInfo)f).Name.ToUpper()))
                    {
                        // For example, a list entry A.DLL:100 matches a local a.dll of exactly 100
                        // bytes, because both sides are upper-cased. A size of 101 fails the
                        // check.
                        if (((FileSystemInfo)f).Exists &&
                            deployList[((FileSystemInfo)f).Name.ToUpper()] == f.Length)
                        { passCount++; }
                        else
                        {
                            ret = false;
                            break;
                        }
                    }
                    else
                    {
                        ret = false;
                        break;
                    }
                }
            }
            catch (ArgumentNullException)
            {
                ret = false;
            }
            catch (Exception)
            {
                ret = false;
            }

            // passCount reaches localFiles.Count only when every file passed without breaking out
            // of the loop.
            return ret && (passCount == localFiles.Count);
        }

        /// <summary>
        /// 将C#语言的assemblys重命名为DLL
        /// </summary>
        /// <param name="sourceAppDir"></param>
        /// <returns></returns
        private static bool RenameLocalCfAssemblys(string sourceAppDir)
        {
            if (String.IsNullOrEmpty(sourceAppDir))
            {
                return false;
            }

            bool ret = true;
            
            try
            {
                // get all assemblys info, the resulting match 2 files: 
                // i.e. .CF and Application.CF, and all are CIL code, 
                // C# language, should rename to .DLL, as same as These
                string[] files = Directory.GetFiles(sourceAppDir, "*.CF"); 
                // Only the top level of the folder is searched. No .CF files means false, and the
                // caller then skips the move for that folder.
                if (files == null || files.Length == 0)
                {
                    return false;
                }
                
                foreach (string file  in files)
                {
                    // Replace changes every case-sensitive ".CF" in the full path. For example,
                    // Application.CF becomes Application.DLL, which matches the *Application.dll
                    // pattern that GetAssemblies searches for.
                    string dllName = file.Replace(".CF", ".DLL");
                    if(String.IsNullOrEmpty(dllName))
                    {
                        return false;
                    }

                    // If a later move throws, the files renamed before it stay renamed and the
                    // method returns false.
                    File.Move(file, dllName);
                }
            }
            catch (UnauthorizedAccessException)
            {
                ret = false;
            }
            catch (ArgumentException)
            {
                ret = false;
            }
            catch (PathTooLongException)
            {
                ret = false;
            }
            catch (DirectoryNotFoundException)
            {
                ret = false;
            }
            catch (FileNotFoundException)
            {
                ret = false;
            }
            catch (IOException)
            {
                ret = false;
            }
            catch (NotSupportedException)
            {
                ret = false;
            }
            catch (Exception)
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// 把更新包上的文件替换APPS文件下的对应的文件
        /// </summary>
        /// <param name="appsDirectory"></param>
        /// <param name="sourceAppDir"></param>
        /// <returns></returns>
        private static bool MoveNeed2UpdateFiles(string appsDirectory, string sourceAppDir)
        {
            // Replaces APPS\<app> with the update folder of the same name. The old folder is
            // moved aside first because Directory.Move fails if the destination exists, and it is
            // put back if the update cannot be moved in.
            if (String.IsNullOrEmpty(appsDirectory) ||
                String.IsNullOrEmpty(sourceAppDir))
            {
                return false;
            }

            if (!Directory.Exists(sourceAppDir))
            {
                return false;
            }

            bool ret = true;
            
            try
            {
                //get the application name
                string app = Path.GetFileName(sourceAppDir);
                // GetFileName on a folder path yields its last segment. For example,
                // \SSDAPPS\Update\MyApp gives MyApp, and the target becomes appsDirectory\MyApp.
                if (String.IsNullOrEmpty(app))
                {
                    return false;
                }

                //get destination file path name
                string targetAppDst = Path.Combine(appsDirectory, app);
                if (String.IsNullOrEmpty(targetAppDst))
                {
                    return false;
                }

                //move the target application directory aside first
                string oldAppDst = targetAppDst + ".OLD";
                // Any leftover .OLD folder is removed first so that moving the current folder
                // aside cannot collide with it.
                Delete(oldAppDst);
                if (Directory.Exists(targetAppDst))
                {
                    Directory.Move(targetAppDst, oldAppDst);
                }

                //move entire application directory to destination, alternative, can
                //copy the single file, however this MAY create error with 
                //MS.Net Framework, we want to limit at most time that copy a file
                //successful, so move a directory at once takes more chance 
                //to success by one time.
                try
                {
                    Directory.Move(sourceAppDir, targetAppDst);
                }
                catch
                {
                    // The old folder is restored and the exception rethrown, so the outer catches
                    // return false with the previous application still in place.
                    if (Directory.Exists(oldAppDst))
                    {
                        Directory.Move(oldAppDst, targetAppDst);
                    }
                    throw;
                }
                // The old copy is deleted only after the new folder has moved in.
                Delete(oldAppDst);
            }
            catch (ArgumentException)
            {
                ret = false;
            }
            catch (PathTooLongException)
            {
                ret = false;
            }
            catch (DirectoryNotFoundException)
            {
                ret = false;
            }
            catch (UnauthorizedAccessException)
            {
                ret = false;
            }
            catch (IOException)
            {
                ret = false;
            }
            catch (Exception)
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// 应用更新前，把Update文件/的那些待更新的文件替换APPS对应位置里面的文件
        /// </summary>
        /// <param name="appsDirectory"></param>
        /// <returns></returns>
        private static void UpdatePendingApplication(string appsDirectory)
        {            
            // A fixed path, independent of appsDirectory.
            string updatePath = @"\SSDAPPS\Update";
            if (!Directory.Exists(updatePath))
            {
                return;
            }
            
            try
            {
                string[] dirs = Directory.GetDirectories(updatePath);
                // An Update folder with no subfolders is simply removed.
                if (dirs == null || dirs.Length == 0)
                {
                    Delete(updatePath);
                    return;
                }

                foreach (var dir in dirs)
                {
                    // Each subfolder is one staged application. The steps run in order: parse the
                    // list, scan local files, compare sizes, delete the list, rename, then move. A
                    // false at any step skips the rest for that folder only.
                    string deployFileList = dir + @"\DEPLOYMENTFILELIST.TXT";
                    Dictionary<string, int> deployFilesList = new Dictionary<string, int>();
                    bool ret = GetDeployFilesList(deployFileList, ref deployFilesList);
                    if (ret && deployFilesList != null && deployFilesList.Count > 0)
                    {
                        List<FileInfo> fileInfos = new List<FileInfo>();
                        ret = GetOneAppsLocalFiles(dir, ref fileInfos);
                        if (ret && fileInfos != null && fileInfos.Count > 0 &&
                            fileInfos.Count == deployFilesList.Count)
                        {
                            ret = CheckDeployListWithLocalFiles(fileInfos, deployFilesList);
                            if (ret == true)
                            {
                                //cut last staff, it contains update check state
                                Delete(deployFileList); 

                                // The rename happens before the move, so the assemblies arrive in
                                // the apps directory already named .DLL.
                                ret = RenameLocalCfAssemblys(dir);
                                if (ret)
                                {
                                    ret = MoveNeed2UpdateFiles(appsDirectory, dir);
                                }
                            }
                        }
                    }
                }

                // This runs whether or not each folder passed, so staged folders that failed
                // validation are discarded too.
                Delete(updatePath); //at the end delete the directory
            }
            catch { }
        }

        /// <summary>
        /// Removes a file, or a whole directory tree, after clearing read-only flags, because
        /// File.Delete and Directory.Delete refuse read-only entries. A path that is neither a file
        /// nor a directory returns true, an empty path returns false, and any exception returns
        /// false.
        /// </summary>
        public static bool Delete(string path)
        {
            if (String.IsNullOrEmpty(path))
                return false;

            bool ret = false;

            try
            {
                // Forward slashes become backslashes before the existence checks.
                path = path.Replace("/", @"\");

                // Delete File
                if (File.Exists(path))
                {
                    // remove read-only attribute
                    RemoveReadOnly(new FileInfo(path));

                    File.Delete(path);
                    return true;
                }

                // delete directory
                // if directory is not empty, delete all subfolder and files.
                if (!Directory.Exists(path))
                {
                    return true;
                }

                // remove read-only attributes in this directory and sub-directories
                RemoveReadOnly(path);

                Directory.Delete(path, true);
                ret = true;
            }
            catch (ArgumentException)
            {
                ret = false;
            }
            catch (DirectoryNotFoundException)
            {
                ret = false;
            }
            catch (NotSupportedException)
            {
                ret = false;
            }
            catch (PathTooLongException)
            {
                ret = false;
            }
            catch (IOException)
            {
                ret = false;
            }
            catch (UnauthorizedAccessException)
            {
                ret = false;
            }
            catch (Exception)
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Clears the flag on the directory itself, then recurses into each subdirectory and clears
        /// each file. Exceptions are not caught here, so they surface in Delete's catches.
        /// </summary>
        private static void RemoveReadOnly(string path)
        {
            if (String.IsNullOrEmpty(path))
                return;

            path = path.Replace("/", @"\");

            if (File.Exists(path))
            {
                RemoveReadOnly(new FileInfo(path));
                return;
            }

            if (!Directory.Exists(path))
                return;

            RemoveReadOnly(new DirectoryInfo(path));

            // Iterate sub-directories
            string[] subDirectories = Directory.GetDirectories(path, "*.*");
            foreach (string subDirectory in subDirectories)
            {
                RemoveReadOnly(subDirectory);
            }

            // Iterate all files in directory
            string[] files = Directory.GetFiles(path, "*.*");
            foreach (string file in files)
            {
                RemoveReadOnly(new FileInfo(file));
            }
        }

        /// <summary>
        /// Clears only the ReadOnly bit and keeps the other attributes; for example,
        /// ReadOnly|Archive becomes Archive.
        /// </summary>
        private static void RemoveReadOnly(FileSystemInfo fileSystemInfo)
        {
            // Remove RO Attribute
            if (((int)fileSystemInfo.Attributes & (int)FileAttributes.ReadOnly)
                ==
                (int)FileAttributes.ReadOnly)
            {
                fileSystemInfo.Attributes = fileSystemInfo.Attributes
                    &
                    ~FileAttributes.ReadOnly;
            }

        }

        /// <summary>
        /// Walks the tree depth-first, adding a folder's own matches before descending. A folder
        /// that vanishes during the walk is skipped, while other exceptions propagate out of
        /// InitializeImports.
        /// </summary>
        private static void GetAssemblies(string rootPath, List<string> assemblies)
        {
            try
            {
                assemblies.AddRange(Directory.GetFiles(rootPath, "*Application.dll"));

                string[] subDirs = Directory.GetDirectories(rootPath);
                if (subDirs != null && subDirs.Length > 0)
                {
                    foreach (var subDir in subDirs)
                    {
                        GetAssemblies(subDir, assemblies);
                    }
                }
            }
            catch (DirectoryNotFoundException)
            { }
        }

        #region Public Static Properties

        /// <summary>
        /// Gets the Imported container object.
        /// </summary>
        public static ICompositionService Container { get; internal set; }

        #endregion

        #region Private Static Methods
        /// <summary>
        /// Drops any file whose lowercase name contains either of the two listed names; for
        /// example, MyTestApplication.dll is dropped. It then keeps the first path for each exact
        /// file name, comparing names case-sensitively.
        /// </summary>
        private static List<string> RemoveDuplicates(List<string> inputList)
        {
            Dictionary<string, int> uniqueStore = new Dictionary<string, int>();
            List<string> finalList = new List<string>();

            foreach (string currValue in inputList)
            {
                string fileName = Path.GetFileName(currValue);
                if (!fileName.ToLower().Contains("agilent.ss.application.dll") && 
                    !fileName.ToLower().Contains("testapplication.dll"))
                {
                    if (!uniqueStore.ContainsKey(fileName))
                    {
                        uniqueStore.Add(fileName, 0);
                        finalList.Add(currValue);
                    }

                }
            }

            return finalList;
        }

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Gets the Export Value.
        /// </summary>
        /// <typeparam name="T">Type of Exported value.</typeparam>
        /// <returns>Returns Exported Value of type.</returns>
        public static T GetExportedValue<T>()
        {
            // Returns default(T) before composition has run. Lookup errors, such as there being no
            // export or several exports for T, are caught and also yield default(T).
            if (Container == null)
                return default(T);

            CompositionContainer actualContainer = Container as CompositionContainer;

            T export;

            export = default(T);
            try
            {
                export = actualContainer.GetExportedValue<T>();
            }
            catch (Exception ex)
            {
                ExceptionToMessage(ex);
            }
  
            return export;
        }

        /// <summary>
        /// Gets the Export.
        /// </summary>
        /// <typeparam name="T">Type of Exported value.</typeparam>
        /// <returns>Returns Exported Value of type.</returns>
        public static Lazy<T> GetExport<T>()
        {
            // Returns null both before composition and when the lookup throws.
            if (Container == null)
                return null;

            CompositionContainer actualContainer = Container as CompositionContainer;

            Lazy<T> export = null;
            try
            {
                export = actualContainer.GetExport<T>();
 
            }
            catch (Exception ex)
            {
                ExceptionToMessage(ex);
            }
            return export;
        }

        public static IEnumerable<T> GetExportedValues<T>()
        {
            // Returns null rather than an empty sequence when Container is unset or the lookup
            // throws, so callers must check for null.
            if (Container == null)
                return null;

            CompositionContainer actualContainer = Container as CompositionContainer;

            IEnumerable<T> export = null;
            try
            {
                export = actualContainer.GetExportedValues<T>();
            }
            catch (Exception ex)
            {
                ExceptionToMessage(ex);
            }
    
            return export;
        }

        public static IEnumerable<Lazy<T>> GetExports<T>()
        {
            // Returns null before composition or on a lookup error, and otherwise returns the
            // container's lazy exports for T.
            if (Container == null)
                return null;

            CompositionContainer actualContainer = Container as CompositionContainer;

            IEnumerable<Lazy<T>> export = null;

            try
            {
                export = actualContainer.GetExports<T>();
 
            }
            catch (Exception ex)
            {
                ExceptionToMessage(ex);
            }
  
            return export;
        }

        public static IEnumerable<Lazy<T, TMetadata>> GetExports<T, TMetadata>()
        {
            // Same behaviour as the single-type GetExports, but each lazy export also carries
            // TMetadata.
            if (Container == null)
                return null;

            CompositionContainer actualContainer = Container as CompositionContainer;

            IEnumerable<Lazy<T, TMetadata>> export = null;

            try
            {
                export = actualContainer.GetExports<T, TMetadata>();
 
            }
            catch (Exception ex)
            {
                ExceptionToMessage(ex);
            }
  
            return export;
        }
   
        /// <summary>
        /// Builds the exception stack trace text, this is the helper function
        /// </summary>
        /// <param name="e"></param>
        private static void ExceptionToMessage(Exception e)
        {
            System.Text.StringBuilder stack = new System.Text.StringBuilder();
            stack.Append(e.Message).Append(System.Environment.NewLine);
            stack.Append(e.StackTrace).Append(System.Environment.NewLine);

            if (e.InnerException != null)
            {
                stack.Append("InnerException").Append(System.Environment.NewLine);
                stack.Append(e.InnerException.Message).Append(System.Environment.NewLine);
                stack.Append(e.InnerException.StackTrace).Append(System.Environment.NewLine);
            }
        }

        public static bool TryGetExports<T, TMetadata>(out IEnumerable<System.ComponentModel.Composition.Primitives.Export> exports)
        {
            List<System.ComponentModel.Composition.Primitives.Export> exportList = new List<System.ComponentModel.Composition.Primitives.Export>();
            // With no container, exports is an empty list rather than null, and the result is
            // false.
            if (Container == null)
            {
                exports = exportList;
                return false;
            }

            CompositionContainer actualContainer = Container as CompositionContainer;

            // Matches exports whose contract name equals T's full name, allowing zero or more. A
            // type-based MEF export uses that name as its contract by default.
            System.ComponentModel.Composition.Primitives.ImportDefinition definition = new System.ComponentModel.Composition.Primitives.ImportDefinition(item => item.ContractName.Equals(typeof(T).FullName), typeof(T).FullName, System.ComponentModel.Composition.Primitives.ImportCardinality.ZeroOrMore, false, false);
            System.ComponentModel.Composition.Hosting.AtomicComposition atomicComposition = new System.ComponentModel.Composition.Hosting.AtomicComposition();
            
            IEnumerable<System.ComponentModel.Composition.Primitives.Export> innerExports;
            bool success = actualContainer.TryGetExports(definition, atomicComposition, out innerExports);
            foreach (var item in innerExports)
            {
                // Keeps only exports whose Metadata is a string-keyed dictionary; TMetadata plays
                // no part in the filter.
                if (item.Metadata as IDictionary<string, object> != null)
                {
                    exportList.Add(item);
                }
            }
            exports = exportList;
            return success;
        }

        #endregion
    }
}
