/*
 * Base for tasks that fetch a URL into a local file. It holds the URL, timeout, target path and an
 * optional MD5 hash, and CheckNeedDo uses them to decide whether a download is needed at all.
 */
using System;
using System.IO;

namespace VLabResource
{
    internal abstract class DownloadTask : Task, IDownloadTask
    {
		#region attr.

		public string Url { get; protected set; }

		public int TimeOut { get; protected set; }

		public string SaveFile { get; protected set; }

		public string Md5Hash { get; protected set; }

        #endregion attr.


		#region ctor.

		/// <summary>
		/// Leaves the properties unset so a subclass can fill them in later, for example from
		/// module data.
		/// </summary>
		protected DownloadTask(IVLabResContext context
            , Action<float> progressCallback = null
            , Action<object> finishedCallback = null
            , Action<VLabInterface.ErrorInfo> errorCallback = null)
            : base(context, progressCallback, finishedCallback, errorCallback)
        {
		}

		public DownloadTask(IVLabResContext context
            , string url
            , int timeOut
            , string saveFile
            , string md5Hash = null
            , Action<float> progressCallback = null
            , Action<object> finishedCallback = null
            , Action<VLabInterface.ErrorInfo> errorCallback = null)
            : base(context, progressCallback, finishedCallback, errorCallback)
		{
			this.Url = url;
			this.TimeOut = timeOut;
			this.SaveFile = saveFile;
			this.Md5Hash = md5Hash;
		}

		#endregion ctor.

        /// <summary>
        /// A missing file always needs downloading, and an existing file with no expected hash
        /// counts as done. Otherwise the normalized local and expected hashes are compared, and a
        /// mismatch means the file is fetched again.
        /// </summary>
        protected override bool CheckNeedDo()
        {
            if(!File.Exists(SaveFile))
            {
                return true;
            }

            if (string.IsNullOrEmpty(Md5Hash))
            {
                return false;
            }

            // The stored hash is replaced by its normalized form, so later reads of Md5Hash see
            // the same value that was compared.
            Md5Hash = MD5Utility.NormalizeMD5Hash(Md5Hash);
            string localHash = MD5Utility.NormalizeMD5Hash(MD5Utility.GetMD5HashFromFile(SaveFile));
            if (localHash == Md5Hash)
            {
                return false;
            }

            return true;
        }

    }
}
