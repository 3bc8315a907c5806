/*
 * Pairs one download URL with its expected checksum as a value that cannot change after
 * construction, exposed through read-only properties.
 */
#region Using Directives

using System;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Win = System.Windows.Forms;
using System.Runtime.CompilerServices;

#endregion Using Directives

namespace AlsaBex
{
    public class FileUrlAndChecksum
    {
        #region Private Members
        private string fileUrl;
        private string fileChecksum;
        #endregion

        #region Properties
        public String FILEURL { get { return fileUrl; } }
        public String FILECHECKSUM { get { return fileChecksum; } }
        #endregion

        #region Constructor
        /// <summary>
        /// Stores both strings as given, with no validation, so null or empty values pass straight
        /// through to FILEURL and FILECHECKSUM.
        /// </summary>
        public FileUrlAndChecksum(String argFileUrl, String argFileChecksum)
        {
            fileUrl = argFileUrl;
            fileChecksum = argFileChecksum;
        }
        #endregion
    }
}
