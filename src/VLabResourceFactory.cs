/*
 * Builds a VLabResourceCore from a configuration. It returns null and logs an error when the
 * configuration is null or CheckParamsIsValid rejects it.
 */
namespace VLabResource
{
    /// <summary>
    /// VLab资源加载工厂
    /// </summary>
    public sealed class VLabResourceFactory
    {
        public static IVLabResourceCore CreateCore(ResCoreConfig resCoreConfig)
        {
            if (resCoreConfig == null || !resCoreConfig.CheckParamsIsValid())
            {
                LogUtility.LogError("CreateCore error: the resCoreConfig is null or invalid.");
                return null;
            }

            return new VLabResourceCore(resCoreConfig);
        }
    }
}
