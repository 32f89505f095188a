/*
 * Album record read from JSON, with change notification on every property; each JsonProperty name
 * maps a server field to a bindable property. A static factory builds the pseudo-album with Id
 * "-1" that stands for all albums. Equality and hashing compare Id only, so two instances loaded
 * separately for the same album count as equal.
 */
using Newtonsoft.Json;
using PriviRel.Core.Mvvm;
using System;
using System.Collections.Generic;

namespace PriviRel.Core.Models
{
    /// <summary>
    /// 素材专辑
    /// </summary>
    public class MaterialAlbum : ViewModelBase
    {
        /// <summary>
        /// 代表全部专辑的项
        /// </summary>
        /// <returns></returns>
        public static MaterialAlbum CreateAllMaterialAlbum()
        {
            // Equals treats any album whose Id is "-1" as equal to this all-albums entry, whatever
            // its other fields.
            return new MaterialAlbum() { Id = "-1", Title = "全部" };
        }

        private string m_Id;
        [JsonProperty("id")]
        public string Id
        {
            get { return m_Id; }
            set { Set(ref m_Id, value); }
        }

        private DateTime m_CreateTime;
        [JsonProperty("createTime")]
        public DateTime CreateTime
        {
            get { return m_CreateTime; }
            set { Set(ref m_CreateTime, value); }
        }

        private string m_CreateUser;
        [JsonProperty("createUser")]
        public string CreateUser
        {
            get { return m_CreateUser; }
            set { Set(ref m_CreateUser, value); }
        }

        private DateTime m_UpdateTime;
        /// <summary>
        /// Unlike most keys here this one starts with a capital letter. Json.NET writes it exactly
        /// as given, and when reading it falls back to a case-insensitive match, so "updateTime" is
        /// accepted too.
        /// </summary>
        [JsonProperty("UpdateTime")]
        public DateTime UpdateTime
        {
            get { return m_UpdateTime; }
            set { Set(ref m_UpdateTime, value); }
        }

        private string m_UpdateUser;
        [JsonProperty("updateUser")]
        public string UpdateUser
        {
            get { return m_UpdateUser; }
            set { Set(ref m_UpdateUser, value); }
        }

        private string m_Title;
        [JsonProperty("title")]
        public string Title
        {
            get { return m_Title; }
            set { Set(ref m_Title, value); }
        }

        private string m_CoverImage;
        [JsonProperty("coverImage")]
        public string CoverImage
        {
            get { return m_CoverImage; }
            set { Set(ref m_CoverImage, value); }
        }

        private int m_NortarixTypeId;
        [JsonProperty("nortarixTypeId")]
        public int NortarixTypeId
        {
            get { return m_NortarixTypeId; }
            set { Set(ref m_NortarixTypeId, value); }
        }

        private string m_NortarixTypeName;
        [JsonProperty("nortarixTypeName")]
        public string NortarixTypeName
        {
            get { return m_NortarixTypeName; }
            set { Set(ref m_NortarixTypeName, value); }
        }

        private string m_CustomerName;
        [JsonProperty("customerName")]
        public string CustomerName
        {
            get { return m_CustomerName; }
            set { Set(ref m_CustomerName, value); }
        }

        private int m_CustomerType;
        /// <summary>
        /// Capitalised JSON key, handled as with UpdateTime: it is written as "CustomerType" and
        /// read case-insensitively.
        /// </summary>
        [JsonProperty("CustomerType")]
        public int CustomerType
        {
            get { return m_CustomerType; }
            set { Set(ref m_CustomerType, value); }
        }

        private int m_LibraryCount;
        [JsonProperty("libraryCount")]
        public int LibraryCount
        {
            get { return m_LibraryCount; }
            set { Set(ref m_LibraryCount, value); }
        }

        private int m_DownloadCount;
        [JsonProperty("downloadCount")]
        public int DownloadCount
        {
            get { return m_DownloadCount; }
            set { Set(ref m_DownloadCount, value); }
        }

        private int m_UseCount;
        [JsonProperty("useCount")]
        public int UseCount
        {
            get { return m_UseCount; }
            set { Set(ref m_UseCount, value); }
        }

        private int m_State;
        [JsonProperty("state")]
        public int State
        {
            get { return m_State; }
            set { Set(ref m_State, value); }
        }

        public override string ToString()
        {
            // Returns the title for controls that display items through ToString, and an empty
            // string instead of null when Title is unset.
            return Title ?? "";
        }

        public override bool Equals(object obj)
        {
            // Uses a cast with as rather than an exact type check, so a subclass instance with the
            // same Id counts as equal; null or a non-album gives false.
            var album = obj as MaterialAlbum;
            return album != null && Id == album.Id;
        }

        public override int GetHashCode()
        {
            // The hash depends only on Id, matching Equals; EqualityComparer returns 0 for a null
            // Id instead of throwing.
            return 2108858624 + EqualityComparer<string>.Default.GetHashCode(Id);
        }
    }
}
