/*
 * Declares an empty internal class List that holds no state.
 */
using System.Collections.Generic;

namespace ValriLia.Model {
    class List {
        public List() {
        }
    }
}
