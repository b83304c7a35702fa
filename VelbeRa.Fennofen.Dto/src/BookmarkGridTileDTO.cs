/*
 * Grid tile data object that refers to a bookmark by its integer id.
 */
using System;
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto
{
    [DtoVersion(typeof(BookmarkGridTileDTO), 1)]
    public class BookmarkGridTileDTO : GridTileDTO
    {
        public BookmarkGridTileDTO() : base()
        {
            // Set after base() runs, so this value replaces any Type the base constructor may
            // assign.
            Type = GridTileType.BookmarkGridTile;
        }

        public int BookmarkId { get; set; }
    }
}
