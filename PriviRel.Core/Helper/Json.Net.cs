/*
 * Holds one page of a paged JSON result: page number, page size, total pages, total rows and the
 * rows themselves. Each member is mapped to its JSON field by JsonProperty. Every setter goes
 * through the base class's Set helper.
 */
using Newtonsoft.Json;
using PriviRel.Core.Models;
using PriviRel.Core.ViewModels;

namespace PriviRel.Core.Helper
{
    public class DataObj<T> : Mvvm.ViewModelBase
    {

       
        private int m_pageNo;
        [JsonProperty("pageNo")]
        public int PageNo

        {
            get { return m_pageNo; }
            set { this.Set(ref m_pageNo, value); }
        }
        private int m_pageSize;
        [JsonProperty("pageSize")]
        public int PageSize

        {
            get { return m_pageSize; }
            set { this.Set(ref m_pageSize, value); }
        }
        private int m_totalPage;
        [JsonProperty("totalPage")]
        public int TotalPage

        {
            get { return m_totalPage; }
            set { this.Set(ref m_totalPage, value); }
        }
        private int m_totalRows;
        [JsonProperty("totalRows")]
        public int TotalRows

        {
            get { return m_totalRows; }
            set { this.Set(ref m_totalRows, value); }
        }
        /// <summary>
        /// ObservableCollection raises a collection change when rows are added to or removed from a
        /// loaded page. Replacing the whole list goes through Set instead.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<T> m_List;
        /// <summary>
        /// The JSON field "rows" maps onto List.
        /// </summary>
        [JsonProperty("rows")]
        public System.Collections.ObjectModel.ObservableCollection<T> List

        {
            get { return m_List; }
            set { this.Set(ref m_List, value); }
        }

    }
   

}
