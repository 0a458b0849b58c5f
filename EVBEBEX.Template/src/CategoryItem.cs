/*
 * Holds a category's index, type and name as mutable virtual properties that derived classes may
 * override.
 */
using EVBEBEX.Template.Enums;

namespace EVBEBEX.Template {
    public class СategoryItem {
        private int index;
        private CategoryType categoryType;
        private string name;
        public virtual int Index { get { return index; } set { index = value; } }
        public virtual CategoryType Type { get { return categoryType; } set { categoryType = value; } }
        public virtual string Name { get { return name; } set { name = value; } }
        public СategoryItem() {
            // A new item starts with index -1 and an empty name instead of null; Type keeps the
            // default value of CategoryType.
            index = -1;
            name = string.Empty;
        }
    }
}
