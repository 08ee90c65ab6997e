using System.Collections.Generic;

namespace Dallefen.Models
{
    /// <summary>
    /// A photo category with the sub-categories the post page offers once it is chosen.
    /// </summary>
    public class Category
    {
        public string IdCat { get; set; }
        public string NomeCat { get; set; }
        public List<SubCategory> ListSubCategory { get; set; }
    }

    public class SubCategory
    {
        public int IdCat { get; set; }
        public string NomeCat { get; set; }
    }
}
