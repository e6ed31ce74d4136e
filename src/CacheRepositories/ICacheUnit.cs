/*
 * Exposes four cache services through one interface whose properties are get-only.
 */
using Cache.CacheRepositories.Institutes;
using Cache.CacheRepositories.Preferences;

namespace Cache.CacheRepositories
{
    public interface ICacheUnit
    {
        public BranchProfileCache InstituteProfile { get; }

        public PreferencesCacheService PreferencesCache { get; }

        public StudentCache StudentCache { get; }

        /// <summary>
        /// The rights property returns an IdentityCache, not a type named for rights.
        /// </summary>
        public IdentityCache RightsCache { get; }

    }
}
