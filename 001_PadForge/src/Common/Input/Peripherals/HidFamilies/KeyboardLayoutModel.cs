using PadForge.Common.Input;
using System;

namespace PadForge.Common.Input.Peripherals.HidFamilies;

/// <summary>
/// plain, record keeping a keyboard model together. 
/// </summary>
/// <param name="Family"> Model family, each of these models have a protocol grouping.</param>
/// <param name="Model"> Model along with size and location if included is the description of the board. </param>
/// <param name="ProductId"> Product Id of the board all models belong to a a specific vendor that produced them.</param>
/// <param name="Key">The key for Logical names. </param>
/// <param name="Recipe">Recipe it is used to look up layouits. </param>
/// <param name="Zone">Used to find a matching physical layout for the keyboard, uses EC values.</param>
/// <param name="Rows">Number of rows in the physical layout.</param>
/// <param name="Cols">Number of columns in the physical layout.</param>
internal sealed record KeyboardLayoutModel(string Family, string Model, int ProductId, string Key, string Recipe, string Zone, int Rows, int Cols);
