/*
 * Holds a branch name plus five JSON strings, one per data set (assay Excel files, assay library
 * info, assays, supplies, distillation units), and the typed objects built from them.
 * ConvertStringToPimsData parses all five strings with DataContractJsonSerializer into the
 * read-only Pims properties, so the strings must be set first. Setup assigns the typed objects
 * directly instead.
 */
namespace BelneLia.TorroRex.ServiceHostWrapper
{
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization.Json;
    using System.Text;
    using PSCAssayContract;

    public class VALVARIAPimsData
    {
        public VALVARIAPimsData()
        {
        }

        public VALVARIAPimsData(string currentBranchName)
        {
            CurrentBranchName = currentBranchName;
        }

        public string CurrentBranchName { get; private set; }

        public string AssayExcelFilesString { get; set; }

        public string AssayLibraryInfoString { get; set; }

        public string AssaysString { get; set; }

        public string SuppliesString { get; set; }

        public string DistillationUnitsString { get; set; }

        public void ConvertStringToPimsData()
        {
            // Each string must be non-null, since Encoding.UTF8.GetBytes throws on null. A throw
            // partway through leaves the earlier properties already replaced.
            PimsAssayExcelFiles = this.ConvertPimsString<PSCAssayContract.AssayExcelFiles>(AssayExcelFilesString);
            PimsAssayLibraryInfo = this.ConvertPimsString<IEnumerable<EntityBase>>(AssayLibraryInfoString);
            PimsAssays = this.ConvertPimsString<PSCAssayContract.Assays>(AssaysString);
            PimsSupplies = this.ConvertPimsString<PSCAssayContract.Supplies>(SuppliesString);
            PimsDistillationUnits = this.ConvertPimsString<PSCAssayContract.DistillationUnits>(DistillationUnitsString);
        }

        /// <summary>
        /// Reads JSON for the data-contract type T from the whole string, encoded as UTF-8.
        /// </summary>
        private T ConvertPimsString<T>(string pims)
            where T : class
        {
            var ser = new DataContractJsonSerializer(typeof(T));
            var memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(pims));
            // The "as" cast yields null instead of throwing when the parsed object is not a T.
            return ser.ReadObject(memoryStream) as T;
        }

        /// <summary>
        /// Only the branch name changes; any previously parsed or assigned Pims objects stay as
        /// they were.
        /// </summary>
        public void SetupForDemo(string currentBranchName)
        {
            CurrentBranchName = currentBranchName;
        }

        public AssayExcelFiles PimsAssayExcelFiles { get; private set; }

        public IEnumerable<EntityBase> PimsAssayLibraryInfo { get; private set; }
        
        public Assays PimsAssays { get; private set; }
        
        public Supplies PimsSupplies { get; private set; }
        
        public DistillationUnits PimsDistillationUnits { get; private set; }

        /// <summary>
        /// The string properties are not touched, so a later ConvertStringToPimsData would
        /// overwrite these objects with whatever the strings hold.
        /// </summary>
        public void Setup(string currentBranchName, AssayExcelFiles pimsAssayExcelFiles, IEnumerable<EntityBase> pimsAssayLibraryInfo, Assays pimsAssays, 
                          Supplies pimsSupplies, DistillationUnits pimsDistillationUnits)
        {
            CurrentBranchName = currentBranchName;
            PimsAssayExcelFiles = pimsAssayExcelFiles;
            PimsAssayLibraryInfo = pimsAssayLibraryInfo;
            PimsAssays = pimsAssays;
            PimsSupplies = pimsSupplies;
            PimsDistillationUnits = pimsDistillationUnits;
        }

        private T Deserialize<T>(string fileName) 
            where T : class
        {
            // Location can be empty, for example for an assembly loaded from bytes, so the file
            // path cannot be built and null is returned.
            var executingLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
            if (string.IsNullOrEmpty(executingLocation))
            {
                return null;
            }

            var dir = Path.GetDirectoryName(executingLocation);
            if (string.IsNullOrEmpty(dir))
            {
                return null;
            }

            var result = default(T);
            FileStream stream = null;

            try
            {
                // The file name is resolved relative to the directory holding the executing
                // assembly.
                stream = new FileStream(Path.Combine(dir, fileName), FileMode.Open, FileAccess.Read);
                var ser = new DataContractJsonSerializer(typeof(T));
                result = (T)ser.ReadObject(stream);
                return result;
            }
            catch (System.Exception)
            {
                // Any failure (missing file, bad JSON, failed cast) yields null rather than an
                // exception.
                result = default(T);
            }
            finally
            {
                // The stream stays null if opening the file failed, hence the null-conditional
                // close.
                stream?.Close();
            }

            return result;
        }
    }
}
