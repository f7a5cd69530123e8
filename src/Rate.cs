/*
 * Persisted record pairing a Name string with a float Value.
 */
using Lephone.Data.Definition;

namespace AppStoreReporter {
    public abstract class Rate : DbObjectModel<Rate> {
        public abstract string Name { get; set; }
        public abstract float Value { get; set; }
    }
}
