/*
 * Downloads and unpacks one equipment package into its own directory under the store directory,
 * and reports an EquipmentInfo. CheckNeedDo says no work is needed only when the platform holds an
 * intact record whose local version and release number match the online ones. The info is marked
 * as returned from cache until a download finishes. At that point it is marked as downloaded, and
 * the platform record is flagged intact and meta-dirty.
 */
using VLabPlatform;
using VLabInterface;

namespace VLabResource
{
    class EquipmentDownTask : MndDownUnzipTask
    {
        protected override object ResultData { get { return equipInfo; } }

        protected EquipmentInfo equipInfo;

        public EquipmentDownTask(IVLabResContext context, ModuleEquipmentData equipData,int timeOut,string storeDir,
                                  System.Action<float> progressCallback = null,
                                  System.Action<object> finishedCallback = null,
                                  System.Action<ErrorInfo> errorCallback = null) 
                    : base(context, equipData.ModuleData,timeOut,null, progressCallback, finishedCallback, errorCallback)
        {
            // The directory is built by plain concatenation, so storeDir must end with a
            // separator. For example, storeDir ending in "/" and code "E1" give storeDir + "E1" +
            // the platform suffix.
            unZipDir = storeDir + equipData.Code + PlatformHelper.PublishStandalone;
            equipInfo = new EquipmentInfo()
            {
                source = DownResSource.ReturnFromCache,
                code = equipData.Code,
                version = equipData.OnlineVersion,
                sourcePath = SaveFile,
                unpackDir = unZipDir,
            };
        }

        protected override bool CheckNeedDo()
        {
            ModuleEquipmentData equip = context.PlatCore.GetEquipmentByCode(equipInfo.code);
            if (equip == null || !equip.IsIntact)
                return true;

            if (!VersionHelper.CheckSameVersion(equip.LocalVersion, equip.OnlineVersion))
                return true;

            if (equip.LocalReleaseNum != equip.OnLineReleaseNum)
                return true;

            return false;
        }

        protected override void OnTaskFinished(object data)
        {
            ModuleEquipmentData equip = context.PlatCore.GetEquipmentByCode(equipInfo.code);
            if (equip != null)
            {
                equip.IsMetaDirty = true;
                equip.IsIntact = true;
            }

            equipInfo.source = DownResSource.DownFromServer;
            base.OnTaskFinished(equipInfo);
        }


    }
}
