/*
 * Declares a student record as the cache stores it and the request that searches and pages those
 * records. A search can narrow by class, by comma-separated section ids and by query text,
 * optionally limited to one selected column.
 */
namespace Core.CL.Models.StudentMicroService.Student
{
    public class StudentBasicRequestResponse
    {
        public long StudentBasicId { get; set; }
        public long BranchClassId { get; set; }
        public long ClassSectionId { get; set; }
        public long FamilyInfoId { get; set; }
        /// <summary>
        /// The tests compare this with the StudentStatus name. An upsert with Pending takes the
        /// student out of the cached list instead of storing it.
        /// </summary>
        public string Status { get; set; } = string.Empty;
        public string FirstName { get; set; } = string.Empty;
        public string FatherName { get; set; } = string.Empty;
        public string OldStudentBasicId { get; set; } = string.Empty;
        public string OldFamilyInfoId { get; set; } = string.Empty;
        public string ContactNumber { get; set; } = string.Empty;
    }

    public class StudentPaginationRequest
    {
        public long InstituteId { get; set; }
        public long BranchId { get; set; }
        public long BranchClassId { get; set; }
        /// <summary>
        /// The tests expect 0 to be read as page 1.
        /// </summary>
        public int PageNumber { get; set; }
        /// <summary>
        /// The tests expect 0 to be read as one record per page.
        /// </summary>
        public int RecordsPerPage { get; set; }
        public string SearchQuery { get; set; } = string.Empty;
        /// <summary>
        /// Read as a comma-separated list of ids. The tests get no match when these are given
        /// without BranchClassId.
        /// </summary>
        public string ClassSectionIds { get; set; } = string.Empty;
        public List<SearchFilter>? SearchFilters { get; set; }
        /// <summary>
        /// Lets a search on contact numbers match students through their FamilyInfoId.
        /// </summary>
        public List<FamilyContact>? FamilyContacts { get; set; }
    }

    /// <summary>
    /// A column that a student search may be limited to; the first selected one is used.
    /// </summary>
    public class SearchFilter
    {
        public int ColumnId { get; set; }
        public bool IsSelected { get; set; }
    }

    public class FamilyContact
    {
        public long FamilyInfoId { get; set; }
        public string ContactNumber { get; set; } = string.Empty;
    }
}
