/*
 * Loads non-null bonus balances for given types, either grouped by type id for all contacts or for
 * one contact.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.Achievements
{
    public interface IBonusBalanceStorage
    {
        IDictionary<Guid, IList<BonusBalance>> GetAllNotNullBalancesByTypes(IList<Guid> bonusTypes);
        IList<BonusBalance> GetNotNullBalancesByTypesForContact(IList<Guid> bonusTypes, Guid contactId);
    }
}
