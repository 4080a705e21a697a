/*
 * Builds one shared string-to-string map whose keys and values are both fetched from
 * StringTable.Get by integer id when the type is initialized. The static constructor fills the
 * public Default field once. The first access to Default therefore triggers every lookup in the
 * list, and later readers just use the finished dictionary. No code here reads from the map;
 * callers index or enumerate Default themselves, so what each pair means is decided by those
 * callers and by the table behind StringTable.
 */
using System.Collections.Generic;
using Resources;

namespace Common.lang
{
    /// <summary>
    /// The class is static, so it has no instances and all of its state lives in the single field
    /// below, one map per application domain.
    /// </summary>
    public static class EnglishUs
    {
        /// <summary>
        /// Keys are compared with the default string equality comparer, which is ordinal and
        /// case-sensitive, so a key that differs only in letter case is not found. Reading a
        /// missing key with the indexer throws KeyNotFoundException, while TryGetValue returns
        /// false instead. The field is not readonly and the dictionary is mutable, so any code can
        /// replace the map or add and remove entries, and every reader sees the change. Dictionary
        /// supports concurrent reads only while no thread is writing to it.
        /// </summary>
        public static Dictionary<string, string> Default;

        /// <summary>
        /// The runtime runs this constructor exactly once, before the first access to Default, and
        /// holds other threads back until it finishes. If anything in it throws, for example one of
        /// the Get calls, the failure is not retried. Every later access to EnglishUs then throws
        /// TypeInitializationException, which wraps the original error.
        /// </summary>
        static EnglishUs()
        {
            // The collection initializer calls Add for each pair in the order written. If two ids
            // resolve to the same key string, the second Add throws ArgumentException, and if a
            // key resolves to null, Add throws ArgumentNullException; either way the whole type
            // fails to initialize as described above. Values may repeat or be null without error.
            // All of the lookups run here, two Get calls per pair, even if only one entry is ever
            // read later. The order written does not affect lookups, and Dictionary does not
            // promise to enumerate entries in insertion order, so callers should not rely on the
            // order of this list.
            Default = new Dictionary<string, string>()
            {
                { StringTable.Get(31998), StringTable.Get(32022) },
                { StringTable.Get(32030), StringTable.Get(47224) },
                { StringTable.Get(32076), StringTable.Get(47236) },
                { StringTable.Get(32134), StringTable.Get(47266) },
                { StringTable.Get(32178), StringTable.Get(47286) },
                { StringTable.Get(32242), StringTable.Get(47324) },
                { StringTable.Get(32306), StringTable.Get(47340) },
                { StringTable.Get(32342), StringTable.Get(47364) },
                { StringTable.Get(32388), StringTable.Get(47402) },
                { StringTable.Get(32554), StringTable.Get(47742) },
                { StringTable.Get(32648), StringTable.Get(47872) },
                { StringTable.Get(32718), StringTable.Get(47902) },
                { StringTable.Get(32830), StringTable.Get(47958) },
                { StringTable.Get(32902), StringTable.Get(47984) },
                { StringTable.Get(32966), StringTable.Get(48006) },
                { StringTable.Get(33036), StringTable.Get(48028) },
                { StringTable.Get(33106), StringTable.Get(48050) },
                { StringTable.Get(33172), StringTable.Get(48074) },
                { StringTable.Get(33270), StringTable.Get(33312) },
                { StringTable.Get(33320), StringTable.Get(33364) },
                { StringTable.Get(33372), StringTable.Get(33418) },
                { StringTable.Get(33426), StringTable.Get(33470) },
                { StringTable.Get(33478), StringTable.Get(33516) },
                { StringTable.Get(33528), StringTable.Get(48208) },
                { StringTable.Get(33636), StringTable.Get(48380) },
                { StringTable.Get(33732), StringTable.Get(48578) },
                { StringTable.Get(33816), StringTable.Get(48738) },
                { StringTable.Get(33892), StringTable.Get(48814) },
                { StringTable.Get(33982), StringTable.Get(48904) },
                { StringTable.Get(34052), StringTable.Get(48950) },
                { StringTable.Get(34154), StringTable.Get(49062) },
                { StringTable.Get(34250), StringTable.Get(49152) },
                { StringTable.Get(34334), StringTable.Get(34392) },
                { StringTable.Get(34486), StringTable.Get(49214) },
                { StringTable.Get(34552), StringTable.Get(49262) },
                { StringTable.Get(34648), StringTable.Get(49408) },
                { StringTable.Get(34710), StringTable.Get(34760) },
                { StringTable.Get(34798), StringTable.Get(49458) },
                { StringTable.Get(34872), StringTable.Get(49526) },
                { StringTable.Get(34942), StringTable.Get(49612) },
                { StringTable.Get(35004), StringTable.Get(49632) },
                { StringTable.Get(35076), StringTable.Get(49690) },
                { StringTable.Get(35130), StringTable.Get(49704) },
                { StringTable.Get(35190), StringTable.Get(49742) },
                { StringTable.Get(35556), StringTable.Get(50072) },
                { StringTable.Get(35616), StringTable.Get(50138) },
                { StringTable.Get(35744), StringTable.Get(50298) },
                { StringTable.Get(35814), StringTable.Get(50340) },
                { StringTable.Get(35892), StringTable.Get(35944) },
                { StringTable.Get(35956), StringTable.Get(50478) },
                { StringTable.Get(36056), StringTable.Get(50684) },
                { StringTable.Get(36140), StringTable.Get(50860) },
                { StringTable.Get(36488), StringTable.Get(51416) },
                { StringTable.Get(36540), StringTable.Get(51434) },
                { StringTable.Get(36664), StringTable.Get(51632) },
                { StringTable.Get(36822), StringTable.Get(51896) },
                { StringTable.Get(36968), StringTable.Get(52154) },
                { StringTable.Get(37056), StringTable.Get(52180) },
                { StringTable.Get(37222), StringTable.Get(52530) },
                { StringTable.Get(37310), StringTable.Get(52700) },
                { StringTable.Get(37352), StringTable.Get(52754) },
                { StringTable.Get(37630), StringTable.Get(52994) },
                { StringTable.Get(37696), StringTable.Get(53022) },
                { StringTable.Get(37854), StringTable.Get(53322) },
                { StringTable.Get(37924), StringTable.Get(53402) },
                { StringTable.Get(37984), StringTable.Get(53460) },
                { StringTable.Get(38040), StringTable.Get(53484) },
                { StringTable.Get(38112), StringTable.Get(53532) },
                { StringTable.Get(38186), StringTable.Get(53576) },
                { StringTable.Get(38328), StringTable.Get(53888) },
                { StringTable.Get(38432), StringTable.Get(54074) },
                { StringTable.Get(38502), StringTable.Get(54180) },
                { StringTable.Get(38620), StringTable.Get(54422) },
                { StringTable.Get(38754), StringTable.Get(54672) },
                { StringTable.Get(38814), StringTable.Get(54692) },
                { StringTable.Get(38892), StringTable.Get(54772) },
                { StringTable.Get(38946), StringTable.Get(54792) },
                { StringTable.Get(39000), StringTable.Get(54804) },
                { StringTable.Get(39054), StringTable.Get(54836) },
                { StringTable.Get(39110), StringTable.Get(54860) },
                { StringTable.Get(39164), StringTable.Get(54908) },
                { StringTable.Get(39224), StringTable.Get(54978) },
                { StringTable.Get(39328), StringTable.Get(55068) },
                { StringTable.Get(39460), StringTable.Get(55256) },
                { StringTable.Get(39538), StringTable.Get(55302) },
                { StringTable.Get(39618), StringTable.Get(55342) },
                { StringTable.Get(39700), StringTable.Get(55390) },
                { StringTable.Get(39776), StringTable.Get(55426) },
                { StringTable.Get(39852), StringTable.Get(55462) },
                { StringTable.Get(39896), StringTable.Get(55502) },
                { StringTable.Get(39942), StringTable.Get(55532) },
                { StringTable.Get(39992), StringTable.Get(55562) },
                { StringTable.Get(40052), StringTable.Get(55596) },
                { StringTable.Get(40114), StringTable.Get(55622) },
                { StringTable.Get(40214), StringTable.Get(55714) },
                { StringTable.Get(40252), StringTable.Get(55728) },
                { StringTable.Get(40308), StringTable.Get(55810) },
                { StringTable.Get(40360), StringTable.Get(55866) },
                { StringTable.Get(40416), StringTable.Get(55910) },
                { StringTable.Get(40464), StringTable.Get(55926) },
                { StringTable.Get(40510), StringTable.Get(55942) },
                { StringTable.Get(40576), StringTable.Get(56028) },
                { StringTable.Get(40646), StringTable.Get(56084) },
                { StringTable.Get(40720), StringTable.Get(56138) },
                { StringTable.Get(40778), StringTable.Get(56220) },
                { StringTable.Get(40838), StringTable.Get(56300) },
                { StringTable.Get(40902), StringTable.Get(56372) },
                { StringTable.Get(40944), StringTable.Get(56408) },
                { StringTable.Get(41000), StringTable.Get(56448) },
                { StringTable.Get(41060), StringTable.Get(56490) },
                { StringTable.Get(41128), StringTable.Get(56566) },
                { StringTable.Get(41180), StringTable.Get(56608) },
                { StringTable.Get(41228), StringTable.Get(56644) },
                { StringTable.Get(41276), StringTable.Get(56666) },
                { StringTable.Get(41320), StringTable.Get(56688) },
            };
        }
    }
}
