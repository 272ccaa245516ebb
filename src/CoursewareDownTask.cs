/*
 * Downloads one courseware file through the file-download base, optionally checked against an MD5
 * hash, and reports a CoursewareInfo pointing at saveFile. The info starts out marked as returned
 * from cache and is switched to downloaded-from-server only when the base reports completion, so
 * callers can tell whether a transfer took place.
 */
using System;
using VLabInterface;
using VLabPlatform;

namespace VLabResource
{
    /// <summary>
    /// 课件的下载项。
    /// </summary>
    internal class CoursewareDownTask : MndDownFileTask
	{
        #region Members

        protected CoursewareInfo courseInfo;

        protected override object ResultData
        {
            get { return courseInfo; }
        }
        
        #endregion

        #region Constructor

        public CoursewareDownTask(IVLabResContext context, string url, int timeOut, string saveFile, string md5Hash = null,
                                Action<float> progressCallback = null,
                                Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            : base(context, url, timeOut, saveFile, md5Hash, progressCallback, finishedCallback, errorCallback)
		{
            // sourcePath is the caller's saveFile itself, because nothing is unpacked.
            courseInfo = new CoursewareInfo()
            {
                source = DownResSource.ReturnFromCache,
                sourcePath = saveFile
            };
		}
        
        #endregion

        #region Override Methods
        
        protected override void OnTaskFinished(object data)
        {
            // courseInfo is passed on in place of the incoming data, so callers get the info
            // object rather than the base's own payload.
            courseInfo.source = DownResSource.DownFromServer;
            base.OnTaskFinished(courseInfo);
        }

        #endregion
    }
}
