/*
 * Describes one sort option: a label for display, a field name string that is sent with
 * whole-library queries, and an integer type that is sent with album item queries.
 */
namespace PriviRel.Modules.MaterialSystem.Models
{
    public class MaterialSortField
    {
        public string SortFieldDisplayName { get; set; }
        public string SortField { get; set; }
        public int SortFieldType { get; set; }

        public MaterialSortField(string sortFieldDisplayName,string sortField,int sortFieldType)
        {
            this.SortFieldDisplayName = sortFieldDisplayName;
            this.SortField = sortField;
            this.SortFieldType = sortFieldType;
        }
    }
}
