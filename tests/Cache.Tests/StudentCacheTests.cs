/*
 * Tests StudentCache's list storage, search, paging and updates on a single list for institute 5,
 * branch 12. Ids runs a search and returns the matching ids in order. Stored prints the cached
 * list as id:status pairs. Because of this, the asserts check order as well as content.
 */
using Cache.CacheRepositories.Institutes;
using Core.CL.Models.StudentMicroService.Student;

namespace Cache.Tests
{
    [Collection(nameof(BackEnd))]
    public class StudentCacheTests
    {
        private readonly StudentCache _students;

        public StudentCacheTests(BackEnd backEnd)
        {
            // xUnit creates a new instance for each test, so each test gets a new unit with an
            // empty cache.
            _students = backEnd.NewUnit().StudentCache;
        }

        /// <summary>
        /// By default a student is in class 1, section 3, with status Active and family id 0.
        /// </summary>
        private static StudentBasicRequestResponse Student(long id, long classId = 1, long sectionId = 3, string firstName = "", string fatherName = "", long familyId = 0, string status = "Active") =>
            new() { StudentBasicId = id, BranchClassId = classId, ClassSectionId = sectionId, FirstName = firstName, FatherName = fatherName, FamilyInfoId = familyId, Status = status };

        private async Task<List<long>> Ids(StudentPaginationRequest request)
        {
            request.InstituteId = 5;
            request.BranchId = 12;
            // 50 per page fits every seeded student on one page. PageNumber is left at 0, which
            // PagesAreCutAndCounted shows is read as page 1.
            request.RecordsPerPage = 50;
            return (await _students.GetStudentList(request))!.Data.Select(x => x.StudentBasicId).ToList();
        }

        private async Task<string> Stored() =>
            string.Join(",", (await _students.GetAllStudents(5, 12)).Select(x => $"{x.StudentBasicId}:{x.Status}"));

        private Task SetTwo() => _students.SetCache(new() { Student(1), Student(2) }, 5, 12);

        [Fact]
        public async Task StudentListIsStoredReadAndRemoved()
        {
            Assert.True(await _students.SetCache(new() { Student(1), Student(2) }, 5, 12));
            Assert.Equal("1:Active,2:Active", await Stored());

            await _students.RemoveCache(5, 12);
            Assert.Empty(await _students.GetAllStudents(5, 12));
        }

        [Fact]
        public async Task SearchFiltersByClassSectionsAndQuery()
        {
            await _students.SetCache(new()
            {
                Student(1, 1, 3, "Ali", "Khan"),
                Student(2, 1, 4, "Sara", "Ali Raza"),
                Student(3, 1, 5, "Omar", "Hamid"),
                Student(4, 2, 6, "Alina", "Tariq"),
            }, 5, 12);

            // Students 1 to 3 are in class 1, sections 3, 4 and 5. Student 4 is the only one in
            // class 2, section 6.
            Assert.Equal(new long[] { 1, 2, 3, 4 }, await Ids(new()));
            Assert.Equal(new long[] { 1, 2, 3 }, await Ids(new() { BranchClassId = 1 }));
            Assert.Equal(new long[] { 1, 2 }, await Ids(new() { BranchClassId = 1, ClassSectionIds = "3,4" }));
            // Section ids given without a class match nothing here, even though students 1 and 2
            // are in sections 3 and 4.
            Assert.Empty(await Ids(new() { ClassSectionIds = "3,4" }));

            // The lowercase query matches names starting with Ali in either name field: student 1
            // by first name, 2 by father name, and 4 by its first name Alina. Student 3 has no
            // such name.
            Assert.Equal(new long[] { 1, 2, 4 }, await Ids(new() { SearchQuery = "ali" }));
            Assert.Equal(new long[] { 1, 2 }, await Ids(new() { SearchQuery = "ali", BranchClassId = 1 }));
            // Class 1 with sections 4 and 5 leaves students 2 and 3, and only student 2 matches
            // the query.
            Assert.Equal(new long[] { 2 }, await Ids(new() { SearchQuery = "ali", BranchClassId = 1, ClassSectionIds = "4,5" }));
        }

        [Fact]
        public async Task SearchKeepsToTheFirstSelectedColumn()
        {
            await _students.SetCache(new()
            {
                Student(1, firstName: "Ali", familyId: 20),
                Student(2, fatherName: "Ali Raza", familyId: 21),
            }, 5, 12);
            // The first entry is not selected, so the column 5 entry applies.
            var firstName = new List<SearchFilter> { new() { ColumnId = 6 }, new() { ColumnId = 5, IsSelected = true } };
            var contacts = new List<FamilyContact> { new() { FamilyInfoId = 21, ContactNumber = "0300-111" } };

            // Without filters both students match: student 1 by first name and student 2 by father
            // name.
            Assert.Equal(new long[] { 1, 2 }, await Ids(new() { SearchQuery = "ali" }));
            // With column 5 selected, student 2, which matched only through its father name, drops
            // out.
            Assert.Equal(new long[] { 1 }, await Ids(new() { SearchQuery = "ali", SearchFilters = firstName }));
            // Neither student carries a contact number, so the match on 111 comes through
            // FamilyContacts, whose entry for family 21 holds it. Column 8 is the one selected.
            Assert.Equal(new long[] { 2 }, await Ids(new() { SearchQuery = "111", SearchFilters = new() { new() { ColumnId = 8, IsSelected = true } }, FamilyContacts = contacts }));
        }

        [Fact]
        public async Task PagesAreCutAndCounted()
        {
            // Nothing is cached yet, so the search gives null rather than an empty page.
            Assert.Null(await _students.GetStudentList(new() { InstituteId = 5, BranchId = 12 }));
            await _students.SetCache(Enumerable.Range(1, 25).Select(id => Student(id)).ToList(), 5, 12);

            // Page 3 at 10 per page skips 20 of the 25 records and keeps the last 5. 25 divided by
            // 10, rounded up, gives 3 pages.
            var page = (await _students.GetStudentList(new() { InstituteId = 5, BranchId = 12, PageNumber = 3, RecordsPerPage = 10 }))!;
            Assert.Equal(new long[] { 21, 22, 23, 24, 25 }, page.Data.Select(x => x.StudentBasicId));
            Assert.Equal((25, 3), (page.TotalRecords, page.TotalPages));

            // PageNumber and RecordsPerPage left at 0 come back as 1 and 1. That gives 25
            // one-record pages, and page 1 holds student 1.
            var zero = (await _students.GetStudentList(new() { InstituteId = 5, BranchId = 12 }))!;
            Assert.Equal((1, 1, 25), (zero.PageNumber, zero.RecordsPerPage, zero.TotalPages));
            Assert.Equal(1, zero.Data.Single().StudentBasicId);
        }

        [Fact]
        public async Task UpsertSingleStudentReplacesAddsAndTakesPendingOut()
        {
            // Upserting into an empty cache returns false and creates no list.
            Assert.False(await _students.UpsertSingleStudent(Student(1), 5, 12));
            Assert.Empty(await _students.GetAllStudents(5, 12));

            await SetTwo();
            Assert.True(await _students.UpsertSingleStudent(Student(1, status: "Left"), 5, 12));
            Assert.True(await _students.UpsertSingleStudent(Student(3), 5, 12));
            // Replacing student 1 removes it and appends the new record, so it moves behind 2.
            // Student 3 is added at the end.
            Assert.Equal("2:Active,1:Left,3:Active", await Stored());

            // Upserting with status Pending removes the student instead of storing it.
            Assert.True(await _students.UpsertSingleStudent(Student(1, status: "Pending"), 5, 12));
            Assert.Equal("2:Active,3:Active", await Stored());
        }

        [Fact]
        public async Task UpsertMultipleStudentsReplacesAddsAndTakesPendingOut()
        {
            Assert.False(await _students.UpsertMultipleStudents(new() { Student(1) }, 5, 12));
            Assert.Empty(await _students.GetAllStudents(5, 12));

            await SetTwo();
            // Student 1 is replaced and 3 is added. Student 2, sent as Pending, is removed,
            // leaving 1 then 3.
            Assert.True(await _students.UpsertMultipleStudents(new() { Student(1, status: "Left"), Student(3), Student(2, status: "Pending") }, 5, 12));
            Assert.Equal("1:Left,3:Active", await Stored());
        }

        [Fact]
        public async Task UpdateStatusChangesOnlyTheMatchingIds()
        {
            await SetTwo();
            // Only id 2 gets the new status, and student 1 and the list order stay as they were.
            Assert.True(await _students.UpdateStatus(new() { 2 }, "Left", 5, 12));
            Assert.Equal("1:Active,2:Left", await Stored());
        }
    }
}
