/*
 * Keeps each institute branch's student roster as one list in a distributed cache and serves
 * paged, filtered views of it. Every method reads or writes the whole list under a single key
 * built from the institute and branch ids, so any change means reading the list, editing it in
 * memory and rewriting all of it. GetStudentList narrows the roster by class, section and search
 * text, then cuts out one page. The upsert and status methods need a roster to be cached already;
 * if none is, they return false and write nothing.
 */
using Cache.Enums;
using Core.CL.Enums;
using Core.CL.Helper;
using Core.CL.Models.Commons.Pagination;
using Core.CL.Models.StudentMicroService.Student;
using Microsoft.Extensions.Caching.Distributed;

namespace Cache.CacheRepositories.Institutes
{
	public class StudentCache
	{
		private readonly IDistributedCache _cache;

		public StudentCache(IDistributedCache cache)
		{
			_cache = cache;
		}

		public async Task<PaginationResponse<StudentBasicRequestResponse>?> GetStudentList(StudentPaginationRequest request)
		{
			try
			{
				int recordToSkip = 0;
				List<StudentBasicRequestResponse> searchResult = new List<StudentBasicRequestResponse>();
				// The full roster is loaded before any filtering; when it is empty, the method
				// returns null rather than an empty page.
				List<StudentBasicRequestResponse> studentList = await GenericCache.GetMany<StudentBasicRequestResponse>(_cache, GetKey(request.InstituteId, request.BranchId));

				if (studentList.Count > 0)
				{
					// A page number or page size of zero is treated as 1, which also keeps the
					// page-count division below from dividing by zero.
					request.PageNumber = request.PageNumber == 0 ? 1 : request.PageNumber;
					request.RecordsPerPage = request.RecordsPerPage == 0 ? 1 : request.RecordsPerPage;

					#region Searching
					// Each branch handles one mix of search text, class id and section ids; a mix
					// not listed, such as section ids with no class id, leaves searchResult empty
					// and gives a page with zero records.
					if (String.IsNullOrEmpty(request.SearchQuery) && request.BranchClassId == 0 && String.IsNullOrEmpty(request.ClassSectionIds))
					{
						searchResult = studentList;
					}
					else if (String.IsNullOrEmpty(request.SearchQuery) && request.BranchClassId > 0 && String.IsNullOrEmpty(request.ClassSectionIds))
					{
						searchResult = studentList.FindAll(x => x.BranchClassId == request.BranchClassId);
					}
					else if (String.IsNullOrEmpty(request.SearchQuery) && request.BranchClassId > 0 && !String.IsNullOrEmpty(request.ClassSectionIds))
					{
						List<long> sectionIds = CommonHelper.ConvertDelimitedStringToList(request.ClassSectionIds);
						searchResult = studentList.FindAll(x => x.BranchClassId == request.BranchClassId && sectionIds.Contains(x.ClassSectionId));
					}
					else if (!String.IsNullOrEmpty(request.SearchQuery) && request.BranchClassId > 0 && !String.IsNullOrEmpty(request.ClassSectionIds))
					{
						List<long> sectionIds = CommonHelper.ConvertDelimitedStringToList(request.ClassSectionIds);
						// Class and section filters are applied first, so the text search only
						// scans students already in the chosen sections.
						searchResult = await GetSearchQueryResult(request, studentList.FindAll(x => x.BranchClassId == request.BranchClassId && sectionIds.Contains(x.ClassSectionId)));
					}
					else if (!String.IsNullOrEmpty(request.SearchQuery) && request.BranchClassId > 0 && String.IsNullOrEmpty(request.ClassSectionIds))
					{
						searchResult = await GetSearchQueryResult(request, studentList.FindAll(x => x.BranchClassId == request.BranchClassId));
					}
					else if (!String.IsNullOrEmpty(request.SearchQuery) && request.BranchClassId == 0 && String.IsNullOrEmpty(request.ClassSectionIds))
					{
						searchResult = await GetSearchQueryResult(request, studentList);
					}
					#endregion

					#region Pagination
					// Records are only skipped when the results exceed one page; otherwise the
					// first records are returned whatever page was asked for. Example: 25 results,
					// 10 per page and page 3 skip 20 and return 5, with TotalPages 3; 8 results on
					// page 2 skip 0 and return all 8.
					recordToSkip = searchResult.Count > request.RecordsPerPage ? (request.PageNumber - 1) * request.RecordsPerPage : 0;

					var finalData = searchResult.Count == 0 ? new List<StudentBasicRequestResponse>() : searchResult?.Skip(recordToSkip)?.Take(request.RecordsPerPage)?.ToList() ?? new List<StudentBasicRequestResponse>();
					var response = new PaginationResponse<StudentBasicRequestResponse>()
					{
						TotalRecords = searchResult.Count,
						PageNumber = request.PageNumber,
						RecordsPerPage = request.RecordsPerPage,
						TotalPages = (int)Math.Ceiling((double)searchResult.Count / request.RecordsPerPage),
						Data = finalData
					};
					return await Task.FromResult(response);

					#endregion
				}
			}
			catch (Exception)
			{
				throw;
			}

			return null;
		}

		public async Task<bool> SetCache(List<StudentBasicRequestResponse> request, long instituteId, long branchId)
		{
			try
			{
				// Nothing is written when the list is empty or either id is not positive, and
				// false is returned.
				if (request?.Count > 0 && instituteId > 0 && branchId > 0)
				{
					await GenericCache.SetAsync(_cache, GetKey(instituteId, branchId), request);
					return await Task.FromResult(true);
				}
			}
			catch (Exception)
			{
				throw;
			}

			return false;
		}

		public async Task<bool> UpsertSingleStudent(StudentBasicRequestResponse? studentToUpsert, long instituteId, long branchId)
		{
			try
			{
				// A cached roster is needed; if there is none for the key, the student is not
				// added and false is returned.
				if (studentToUpsert?.StudentBasicId > 0 && instituteId > 0 && branchId > 0)
				{
					var studentList = await GenericCache.GetMany<StudentBasicRequestResponse>(_cache, GetKey(instituteId, branchId));
					if (studentList?.Count > 0)
					{
						// A student whose status is Pending is dropped from the cached roster
						// instead of being updated.
						if (studentToUpsert.Status == StudentStatus.Pending.ToString())
						{
							studentList.RemoveAll(x => x.StudentBasicId == studentToUpsert.StudentBasicId);
						}
						else
						{
							var studentFind = studentList.Find(x => x.StudentBasicId == studentToUpsert.StudentBasicId);
							if (studentFind?.StudentBasicId > 0)
							{
								// Replacing by removing and then appending moves the updated
								// student to the end, so the cached order changes with each
								// update.
								studentList.Remove(studentFind);
								studentList.Add(studentToUpsert);
							}
							else
							{
								studentList.Add(studentToUpsert);
							}
						}
						await GenericCache.SetAsync(_cache, GetKey(instituteId, branchId), studentList);
						return true;
					}
				}
			}
			catch (Exception)
			{
				throw;
			}

			return false;
		}

		public async Task<bool> UpsertMultipleStudents(List<StudentBasicRequestResponse>? studentListToUpsert, long instituteId, long branchId)
		{
			try
			{
				if (studentListToUpsert?.Count > 0)
				{
					List<StudentBasicRequestResponse> studentList = null;
					foreach (var studentToUpsert in studentListToUpsert)
					{
						if (studentToUpsert?.StudentBasicId > 0 && instituteId > 0 && branchId > 0)
						{
							// The cached roster is fetched on the first valid student, and every
							// later change in the loop edits that same in-memory list.
							studentList ??= await GenericCache.GetMany<StudentBasicRequestResponse>(_cache, GetKey(instituteId, branchId));
							if (studentList?.Count > 0)
							{
								if (studentToUpsert.Status == StudentStatus.Pending.ToString())
								{
									studentList.RemoveAll(x => x.StudentBasicId == studentToUpsert.StudentBasicId);
								}
								else
								{
									var studentFind = studentList.Find(x => x.StudentBasicId == studentToUpsert.StudentBasicId);
									
									if (studentFind?.StudentBasicId > 0)
									{
										studentList.Remove(studentFind);
										studentList.Add(studentToUpsert);
									}
									else
									{
										studentList.Add(studentToUpsert);
									}
								}
							}
						}
					}

					// If the removals leave the list empty, nothing is written back and the roster
					// cached before stays as it was.
					if (studentList?.Count > 0)
					{
						await GenericCache.SetAsync(_cache, GetKey(instituteId, branchId), studentList);
						return true;
					}
                    return false;
                }
			}
			catch (Exception)
			{
				throw;
			}

			return false;
		}

		public async Task<bool> UpdateStatus(List<long>? studentIds, string status, long instituteId, long branchId)
		{
			try
			{
				if (studentIds?.Count > 0 && instituteId > 0 && branchId > 0)
				{
					var studentList = await GenericCache.GetMany<StudentBasicRequestResponse>(_cache, GetKey(instituteId, branchId));
					if (studentList?.Count > 0)
					{
						// Statuses are changed on the loaded objects in place; ids not in the
						// roster are ignored, and the whole list is rewritten even when none
						// matched.
						studentList.Where(x => studentIds.Contains(x.StudentBasicId))?.ToList()?.ForEach(x => x.Status = status);
						await GenericCache.SetAsync(_cache, GetKey(instituteId, branchId), studentList);
						return true;
					}
				}
			}
			catch (Exception)
			{
				throw;
			}

			return false;
		}

		public async Task<bool> RemoveCache(long instituteId, long branchId)
		{
			try
			{
				return await GenericCache.Remove(_cache, GetKey(instituteId, branchId));
			}
			catch (Exception)
			{
				throw;
			}
		}

		public async Task<List<StudentBasicRequestResponse>> GetAllStudents(long instituteId, long branchId)
		{
			try
			{
				// A null result from the cache becomes an empty list, so callers never receive
				// null.
				return await GenericCache.GetMany<StudentBasicRequestResponse>(_cache, GetKey(instituteId, branchId)) ?? new List<StudentBasicRequestResponse>();
			}
			catch (Exception)
			{
				throw;
			}
		}

		private string GetKey(long instituteId, long branchId)
		{
			// Every method uses this one key for each institute and branch pair, so all reads and
			// writes touch the same roster entry.
			return GenericCache.GetKey(CacheKeys.STUDENTLIST, instituteId, branchId);
		}

		private async Task<List<StudentBasicRequestResponse>> GetSearchQueryResult(StudentPaginationRequest request, List<StudentBasicRequestResponse> students)
		{
			try
			{
				var searchResult = new List<StudentBasicRequestResponse>();
				// The query is upper-cased once and compared with upper-cased name and old-id
				// fields, so those matches ignore case; numeric ids and contact numbers are
				// compared as plain text.
				string? searchQuery = request.SearchQuery.ToUpper();
				// The first selected search filter picks the column to match; with no filter
				// selected, columnId is 0, which searches all fields at once.
				var columnId = request.SearchFilters?.Find(x => x.IsSelected)?.ColumnId ?? 0;
				List<long> familyInfoIds = new List<long>();

				if (columnId == 0)
				{
					// In the all-fields search, numeric and old ids match only by prefix, while
					// names and the contact number match anywhere; for example, query 12 finds id
					// 1203 here, but column 2 would also find 5120.
					return await Task.FromResult(students.FindAll(x => x.FirstName.ToUpper().Contains(searchQuery) || 
																	   x.FatherName.ToUpper().Contains(searchQuery) || 
																	   x.StudentBasicId.ToString().StartsWith(searchQuery) || 
																	   x.FamilyInfoId.ToString().StartsWith(searchQuery) || 
																	   x.OldStudentBasicId.ToUpper().StartsWith(searchQuery) || x.OldFamilyInfoId.ToUpper().StartsWith(searchQuery) || 
																	   x.ContactNumber.Contains(searchQuery)));
				}
				else if (columnId == 1)
				{
					return await Task.FromResult(students.FindAll(x => x.OldStudentBasicId.ToUpper().Contains(searchQuery)));
				}
				else if (columnId == 2)
				{
					return await Task.FromResult(students.FindAll(x => x.StudentBasicId.ToString().Contains(searchQuery)));
				}
				else if (columnId == 3)
				{
					return await Task.FromResult(students.FindAll(x => x.OldFamilyInfoId.ToUpper().Contains(searchQuery)));
				}
				else if (columnId == 4)
				{
					return await Task.FromResult(students.FindAll(x => x.FamilyInfoId.ToString().Contains(searchQuery)));
				}
				else if (columnId == 5)
				{
					return await Task.FromResult(students.FindAll(x => x.FirstName.ToUpper().Contains(searchQuery)));
				}
				else if (columnId == 6)
				{
					return await Task.FromResult(students.FindAll(x => x.FatherName.ToUpper().Contains(searchQuery)));
				}
				else if (columnId == 7)
				{
					return await Task.FromResult(students.FindAll(x => x.ContactNumber.Contains(searchQuery)));
				}
				else if (columnId == 8)
				{
					// Column 8 matches the query against the contact numbers given in the
					// request's FamilyContacts, then keeps the students whose FamilyInfoId is
					// among those matches.
					familyInfoIds = request.FamilyContacts?.FindAll(x => x.ContactNumber.Contains(searchQuery))?.Select(x => x.FamilyInfoId)?.ToList() ?? new List<long>();
					return familyInfoIds.Count == 0
						? await Task.FromResult(new List<StudentBasicRequestResponse>())
						: await Task.FromResult(students.FindAll(x => familyInfoIds.Contains(x.FamilyInfoId)));
				}
			}
			catch (Exception)
			{
				throw;
			}

			// Column ids other than 0 through 8 fall through to an empty result.
			return new List<StudentBasicRequestResponse>();
		}
	}
}
