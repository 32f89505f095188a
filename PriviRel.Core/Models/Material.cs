/*
 * Material record read from JSON, with change notification for binding. The JsonProperty fields
 * carry the server data, while download state, progress and completed bytes are JsonIgnore values
 * held only in memory. Setting FileSize also refreshes FileSizeM. ZIPath, PakName, PakInfoName and
 * PngName are rebuilt from Id and FileName on every read, and equality and hashing go by Id.
 */
using Newtonsoft.Json;
using PriviRel.Core.Constants;
using PriviRel.Core.Downloader;
using PriviRel.Core.Mvvm;
using System.IO;

namespace PriviRel.Core.Models
{
    /// <summary>
    /// 素材
    /// </summary>
    public class Material : ViewModelBase
    {
        private string _id;
        [JsonProperty("id")]
        public string Id
        {
            get { return _id; }
            set { Set(ref _id, value); }
        }

        private string _title;
        [JsonProperty("title")]
        public string Title
        {
            get { return _title; }
            set { Set(ref _title, value); }
        }

        private string _resource;
        [JsonProperty("resource")]
        public string Resource
        {
            get { return _resource; }
            set { Set(ref _resource, value); }
        }

        private string _coverImage;
        [JsonProperty("coverImage")]
        public string CoverImage
        {
            get { return _coverImage; }
            set { Set(ref _coverImage, value); }
        }

        private string _fileType;
        [JsonProperty("fileType")]
        public string FileType
        {
            get { return _fileType; }
            set { Set(ref _fileType, value); }
        }

        private long _fileSize;
        [JsonProperty("fileSize")]
        public long FileSize
        {
            get { return _fileSize; }
            set
            {
                Set(ref _fileSize, value);
                // Integer division to whole MiB, rounding down: 5,500,000 bytes gives 5371 and
                // then 5, and anything under 1,048,576 bytes gives 0. FileSizeM is only updated
                // here, so a value set on it directly is overwritten by the next FileSize
                // assignment.
                FileSizeM = value / 1024 / 1024;
            }
        }

        private string _fileName;
        [JsonProperty("fileName")]
        public string FileName
        {
            get { return _fileName; }
            set { Set(ref _fileName, value); }
        }

        private int _downloadCount;
        [JsonProperty("downloadCount")]
        public int DownloadCount
        {
            get { return _downloadCount; }
            set { Set(ref _downloadCount, value); }
        }

        private int _useCount;
        [JsonProperty("useCount")]
        public int UseCount
        {
            get { return _useCount; }
            set { Set(ref _useCount, value); }
        }

        private int _sort;
        [JsonProperty("sort")]
        public int Sort
        {
            get { return _sort; }
            set { Set(ref _sort, value); }
        }

        private int _state;
        [JsonProperty("state")]
        public int State
        {
            get { return _state; }
            set { Set(ref _state, value); }
        }

        private FileDownloadStatus _DownLoadState;
        [JsonIgnore]
        public FileDownloadStatus DownLoadState
        {
            get { return _DownLoadState; }
            set { Set(ref _DownLoadState, value); }
        }

        private int _progressvalue;
        [JsonIgnore]
        public int ProgressValue
        {
            get { return _progressvalue; }
            set { Set(ref _progressvalue, value); }
        }

        private long _downloadCompleted;
        [JsonIgnore]
        public long DownloadCompleted
        {
            get { return _downloadCompleted; }
            set { Set(ref _downloadCompleted, value); }
        }

        private long _fileSizeM;
        [JsonIgnore]
        public long FileSizeM
        {
            get { return _fileSizeM; }
            set { Set(ref _fileSizeM, value); }
        }

        private int m_FreeTrial;
        [JsonProperty("freeTrial")]
        public int FreeTrial
        {
            get { return m_FreeTrial; }
            set { Set(ref m_FreeTrial, value); }
        }

        private string m_Tag;
        [JsonProperty("tag")]
        public string Tag
        {
            get { return m_Tag; }
            set { Set(ref m_Tag, value); }
        }

        [JsonIgnore]
        public string ZIPath
        {
            // Gives one path per material Id inside ThreeDZipFilePath; the last part is the Id
            // itself, with no extension added.
            get { return Path.Combine(FilePaths.ThreeDZipFilePath, Id); }
        }

        [JsonIgnore]
        public string PakName
        {
            // Swaps the extension of FileName, so "tree.zip" gives "tree.pak" and a name with no
            // extension just gains ".pak"; a null FileName gives null.
            get { return Path.ChangeExtension(FileName, ".pak"); }
        }

        [JsonIgnore]
        public string PakInfoName
        {
            // Appends rather than replaces, so "tree.pak" gives "tree.pak.info", the same
            // pak-name-plus-.info pattern Scene uses for info files; with a null FileName the
            // result is just ".info".
            get { return PakName + ".info"; }
        }

        [JsonIgnore]
        public string PngName
        {
            get { return Path.ChangeExtension(FileName, ".png"); }
        }

        public override bool Equals(object obj)
        {
            // Requires the exact same runtime type, so a subclass instance never equals a Material
            // even with the same Id; two Materials whose Ids are both null compare equal.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            return Id == (obj as Material).Id;
        }

        public override int GetHashCode()
        {
            // Hashes the Id so that equal Materials share a bucket, which means Id must not change
            // while the object is in a HashSet or used as a dictionary key; a null Id falls back
            // to the base hash.
            return Id?.GetHashCode() ?? base.GetHashCode();
        }
    }
}
