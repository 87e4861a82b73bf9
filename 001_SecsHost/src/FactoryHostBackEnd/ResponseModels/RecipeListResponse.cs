/*
 * Response holding recipe names; the list starts empty rather than null.
 */
using FactoryHostBackEnd.Models;
using System.Collections.Generic;

namespace FactoryHostBackEnd.ResponseModels
{
    public class RecipeListResponse
    {
        public List<string> RecipeList { get; set; } = new();
    }
}
