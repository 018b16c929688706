namespace IXVEVO.SupportFramework.Common.Utilities
{
    public class AppProperties
    {
        /// <summary>
        /// Kinds of action items that the suite's service lists
        /// </summary>
        public enum ActionTypes
        {
            UPDATEACTION
        }
    }
}
