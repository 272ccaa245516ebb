/*
 * A file download whose finished result is a PureFileInfo rather than the bare path. The
 * PureFileInfo records the save path and whether the file was already cached or fetched from the
 * server.
 */
using System;

namespace VLabResource
{
    internal class PureFileDownTask : MndDownFileTask
    {
        #region member var.

        protected PureFileInfo fileInfo;

        #endregion member var.


        #region attr.

        protected override object ResultData
        {
            get
            {
                return fileInfo;
            }
        }

        #endregion attr.


        #region ctor.

        public PureFileDownTask(IVLabResContext context
            , string url
            , int timeOut
            , string saveFile
            , string md5Hash = null
            , Action<float> progressCallback = null
            , Action<object> finishedCallback = null
            , Action<VLabInterface.ErrorInfo> errorCallback = null)
            : base(context, url, timeOut, saveFile, md5Hash, progressCallback, finishedCallback, errorCallback)
        {
            this.fileInfo = new PureFileInfo();
            // Starts as ReturnFromCache, which is what listeners get when Start finds a valid
            // local file and never reaches OnTaskFinished.
            this.fileInfo.source = DownResSource.ReturnFromCache;
            this.fileInfo.sourcePath = saveFile;
        }

        #endregion ctor.

        #region method

        protected override void OnTaskFinished(object data)
        {
            // Any finish reported by the manager marks the file as downloaded, and this also
            // happens when the finish is only recorded during a pause and replayed later. The base
            // ignores the argument and sends ResultData, which is this same fileInfo.
            fileInfo.source = DownResSource.DownFromServer;

            base.OnTaskFinished(fileInfo);
        }

        #endregion method
    }
}
