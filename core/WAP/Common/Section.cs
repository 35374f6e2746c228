/*
 * Holds a titled group of categories and whether new categories may be added. The constructor
 * starts Categories as an empty list, but the setter also accepts null.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.Common
{
    public class Section
    {
        private string title;
        private bool allowNewCategories;
        private List<Category> categories;

        public Section()
        {
            Categories = new List<Category>();
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public bool AllowNewCategories
        {
            get { return allowNewCategories; }
            set { allowNewCategories = value; }
        }

        public List<Category> Categories
        {
            get { return categories; }
            set { categories = value; }
        }
    }


}
