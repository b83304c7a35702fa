/*
 * One page of results with its paging info; the constructor keeps the given list as Data without
 * copying it and builds PagingInfo from the page size and total count.
 */
using System.Collections.Generic;
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
	[DtoVersion(typeof(PagedResultDTO<>), 1)]
	public class PagedResultDTO<T> : BaseDto
		where T : BaseDto
	{
		public PagedResultDTO(
			List<T> items,
			int pageSize,
			long totalRecordCount)
		{
			Data = items;

			Paging = new PagingInfo
			{
				PageSize = pageSize,
				TotalRecordCount = totalRecordCount
			};
		}

		public List<T> Data { get; set; }

		public PagingInfo Paging { get; set; }

		public class PagingInfo
		{
			public int PageSize { get; set; }

			public long TotalRecordCount { get; set; }
		}
	}
}
