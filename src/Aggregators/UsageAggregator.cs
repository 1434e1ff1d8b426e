/*
 * Collects, during the prepare pass, which exported models use a feature or trait, so that the
 * feature and trait converters can list their users.
 */
using System.Collections.Generic;
using Elravo.ModelFramework;

namespace Elravo.Reporting.XmlContentExport.Aggregators
{
    public abstract class UsageAggregator<T> where T : BaseModel
    {
        private readonly Dictionary<ulong, List<BaseModel>> mUsers = new Dictionary<ulong, List<BaseModel>>();

        public void Reset()
        {
            mUsers.Clear();
        }

        /// <summary>
        /// Records aUser as a user of aUsed; a user is recorded once.
        /// </summary>
        public void Add(T aUsed, BaseModel aUser)
        {
            List<BaseModel> lUsers;
            if (!mUsers.TryGetValue(aUsed.Id, out lUsers))
            {
                lUsers = new List<BaseModel>();
                mUsers.Add(aUsed.Id, lUsers);
            }
            if (!lUsers.Contains(aUser))
            {
                lUsers.Add(aUser);
            }
        }

        public List<BaseModel> GetUsers(T aUsed)
        {
            List<BaseModel> lUsers;
            return mUsers.TryGetValue(aUsed.Id, out lUsers) ? lUsers : new List<BaseModel>();
        }
    }
}
