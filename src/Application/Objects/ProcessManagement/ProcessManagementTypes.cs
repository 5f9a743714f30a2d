/*
 * Enums with explicit codes: 13 and 14 for material format, 1 and 2 for recipe method.
 */
namespace Torrozo.Semi.Application.Objects.ProcessManagement
{
    public enum MaterialFormatType
    {
        QuantityInCarriers = 13,
        QuantityInSubstrates = 14
    }

    public enum PRRecipeMethodType
    {
        RecipeOnly = 1,
        RecipeWithVariableTuning = 2
    }
}
