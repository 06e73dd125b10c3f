using System;

using Daldevel.Hub.Interoperability.Common.Attributes;

namespace Daldevel.Hub
{
    /// <summary>
    /// Represents the portions of the element record that ought to be returned
    /// in a package. It is a flags combinable value to specify many different
    /// return parts. For example, the return part of the path of a folder (the
    /// whole record inclusive) can be combined to the part of the folder IDs.
    /// The default is the folder IDs, all folders to which the element beholds.
    /// </summary>
    [AngularModelGenerator]
    [Flags]
    public enum AssetElementSearchInclude
    {
        /// <summary>
        /// Represents the default whenever unspecified.
        /// </summary>
        Default = 0x00,
        /// <summary>
        /// Include nothing other than the element ID.
        /// </summary>
        None = 0x01,
        /// <summary>
        /// Include the path of the element in the search result regardlessly. This also includes
        /// the folder IDs of the parent folder eventually.
        /// </summary>
        Path = 0x02,
    }

    /// <summary>
    /// Represents different output to append to the element search including
    /// the created token, whether there is a next page, the total number of
    /// records found, the amount of records, and so on.
    /// </summary>
    [AngularModelGenerator]
    [Flags]
    public enum AssetElementSearchOutput
    {
        /// <summary>
        /// Represents the default whenever it is unspecified. The default is
        /// the combination of both ParentFolderIDs and AncestorFolders.
        /// </summary>
        Default = 0x00,
        /// <summary>
        /// Include the element's hierarchical folder information. It will
        /// include the parent folder ID of the element and all ancestor folders
        /// IDs forming its path, if any.
        /// </summary>
        ParentFolderIDs = 0x01,
        /// <summary>
        /// Include the element's ancestor folders. It will include the name of
        /// all ancestor folders forming its path name, if any.
        /// </summary>
        AncestorFolders = 0x03,
    }

    /// <summary>
    /// Represents the page to retrieve when issuing a search query.
    /// </summary>
    [AngularModelGenerator]
    public enum AssetSearchRequestedPage
    {
        /// <summary>
        /// Represents the default whenever unspecified. The default is the first
        /// page.
        /// </summary>
        Default = 0x00,
        /// <summary>
        /// Retrieves the first page.
        /// </summary>
        First,
        /// <summary>
        /// Retrieves the next page.
        /// </summary>
        Next,
        /// <summary>
        /// Retrieves the previous page.
        /// </summary>
        Previous,
    }
}
