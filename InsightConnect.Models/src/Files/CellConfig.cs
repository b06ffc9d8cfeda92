using System;

namespace InsightConnect.Models.Files;

/// <summary>
/// Represents the configuration of a single cell, including its identifier, title, value selector, and width.
/// </summary>
/// <typeparam name="T">The type of the property bound to the cell.</typeparam>
public class CellConfig<T>
{
    /// <summary>
    /// Gets or sets the unique identifier for the cell.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the title of the cell.
    /// </summary>
    public required string Title { get; set; }

    /// <summary>
    /// Gets or sets a function to select the value to display in the cell.
    /// </summary>
    public required Func<T, string> ValueSelector { get; set; }

    /// <summary>
    /// Gets or sets the width of the cell.
    /// </summary>
    public double CellWidth { get; set; }
}
