/*
 * A bike state that can be reloaded in place, from another state or from its parts, and refreshed
 * as time passes.
 */
using System;

namespace NORTENIX.Model.State
{
    public interface IStateInfoMutable : IStateInfo
    {
        TimeSpan? RemainingTime { get; }

        void Load(IStateInfo p_oState);

        void Load(InUseStateEnum p_oState, DateTime? p_oFrom = null, string p_strMailAddress = null, string p_strCode = null, NotifyPropertyChangedLevel notifyLevel = NotifyPropertyChangedLevel.All);

        void UpdateOnTimeElapsed();
    }
}
