using System;
using System.Collections.Generic;
using Cysaren.WebAccessMvc.Service;

namespace Cysaren.WebAccessMvc.Models;

/// <summary>
/// One selectable report column; Position carries the enum value so the selection can be rebuilt
/// from a stored number.
/// </summary>
public class InfoType
{
	/// <summary>Backing value for the <see cref="Name" /> property.</summary>
	private string m_Name;

	/// <summary>Backing value for the <see cref="Selected" /> property.</summary>
	private bool m_Selected;

	/// <summary>Backing value for the <see cref="IsExpensive" /> property.</summary>
	private bool m_IsExpensive;

	/// <summary>Backing value for the <see cref="DisplayName" /> property.</summary>
	private string m_DisplayName;

	/// <summary>Backing value for the <see cref="Position" /> property.</summary>
	private sbyte m_Position;

	/// <summary>
	///   Gets or sets the technical name of the InfoType.
	/// </summary>
	public string Name
	{
		get => m_Name;
		set => m_Name = value;
	}

	/// <summary>
	///   Gets or sets the InfoType's Display name.
	///   The name are retrieved from the <see cref="Service.OleService"/>
	/// </summary>
	public string DisplayName
	{
		get => m_DisplayName;
		set => m_DisplayName = value;
	}

	/// <summary>
	///   Gets or sets a value indicating whether the InfoType is selected.
	/// </summary>
	public bool Selected
	{
		get => m_Selected;
		set => m_Selected = value;
	}

	/// <summary>
	///   Gets or sets the Position of the InfoType.
	///   Used for serialization.
	/// </summary>
	public sbyte Position
	{
		get => m_Position;
		set => m_Position = value;
	}

	/// <summary>
	///   Gets or sets a value indicating whether the InfoType is expensive.
	///   If an InfoType is expensive, the report can be very consuming.
	///   special authorization required.
	/// </summary>
	public bool IsExpensive
	{
		get => m_IsExpensive;
		set => m_IsExpensive = value;
	}

	public InfoType(string pName, string pDisplayName, bool pIsExpensive, sbyte pPosition)
	{
		m_Name = pName;
		m_DisplayName = pDisplayName;
		m_IsExpensive = pIsExpensive;
		m_Position = pPosition;
	}

	public InfoType()
	{
		// For xml deserializer
	}

	/// <summary>
	/// Builds one entry per value of the enum type of pEnum; the caption and cost come from the OLE
	/// service by the enum member name.
	/// </summary>
	public static IList<InfoType> GetInfoTypes(OleService pOleService, Enum pEnum)
	{
		Classes.DebugLog.Log("Start InfoType GetInfoTypes");

		List<InfoType> infoTypes = [];

		foreach (object infoType in Enum.GetValues(pEnum.GetType()))
		{
			var isExpensive = pOleService.IsColumnExpensive(infoType.ToString() ?? string.Empty);
			var displayName = pOleService.GetColumnCaption(infoType.ToString() ?? string.Empty);
			// Unboxing to sbyte requires the enum's underlying type to be sbyte; any other
			// underlying type throws InvalidCastException.
			var position = (sbyte)infoType;

			infoTypes.Add(
				new InfoType(infoType.ToString() ?? string.Empty, displayName, isExpensive, position));
		}

		Classes.DebugLog.Log("End InfoType GetInfoTypes");
		return infoTypes;
	}

	/// <summary>
	/// Gets a list of all expensive <see cref="Helpers.InfoTypes.Details"/> depending
	/// on the current license.
	/// </summary>
	/// <param name="pOleService">
	///  The current <see cref="Service.OleService"/>
	/// </param>
	/// <returns>
	/// Returns a list of all expensive InfoTypes.
	/// </returns>
	public static IList<sbyte> GetExpensiveInfoTypeIDs(OleService pOleService)
	{
		List<sbyte> expensiveInfoTypes = [];

		// Only the Details enum is checked here, independent of the enum passed to GetInfoTypes.
		foreach (Helpers.InfoTypes.Details infoType in Enum.GetValues(typeof(Helpers.InfoTypes.Details)))
		{
			if (pOleService.IsColumnExpensive(infoType.ToString()))
			{
				expensiveInfoTypes.Add((sbyte)infoType);
			}
		}

		return expensiveInfoTypes;
	}
}
