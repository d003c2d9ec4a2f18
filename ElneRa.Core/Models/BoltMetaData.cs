/*
 * Enums for choosing a bolt's size, type and material, labelled through DescriptionAttribute for
 * Extensions.Description; each NotSelected member is the first value, 0, and its label is the
 * placeholder text.
 */
using MathNet.Numerics.Statistics.Mcmc;
using Prism.Mvvm;
using System;

namespace ElneRa.Core.Models
{
	public enum BoltSizes
	{
		[System.ComponentModel.Description("Bolt Size")]
		NotSelected,
		[System.ComponentModel.Description("M12")]
		M12,
		[System.ComponentModel.Description("M16")]
		M16,
		[System.ComponentModel.Description("M20")]
		M20,
		[System.ComponentModel.Description("M24")]
		M24,
		[System.ComponentModel.Description("M30")]
		M30,
		[System.ComponentModel.Description("M36")]
		M36,
		[System.ComponentModel.Description("M42")]
		M42,
		[System.ComponentModel.Description("M48")]
		M48,
		[System.ComponentModel.Description("M56")]
		M56,
		[System.ComponentModel.Description("M64")]
		M64,
		[System.ComponentModel.Description("M72")]
		M72,
		/// <summary>
		/// M14 to M100 have no Description, so Description() title-cases the name, and "M14" stays
		/// "M14".
		/// </summary>
		M14,
		M18,
		M22,
		M27,
		M33,
		M39,
		M45,
		M52,
		M60,
		M80,
		M90,
		/// <summary>
		/// Members take implicit numbers in order, so M14 is 12 and M100 is 23, and inserting one
		/// renumbers every member after it.
		/// </summary>
		M100
	}
    public enum BoltTypes
	{
		[System.ComponentModel.Description("Bolt Type")]
		NotSelected,
		[System.ComponentModel.Description("HV")]
		HV,
		[System.ComponentModel.Description("ISO 4014")]
		ISO4014,
		[System.ComponentModel.Description("Thread Rod")]
		ThreadRod
	}

	/// <summary>
	/// ToVelocity returns 5892.8 m/s for every member.
	/// </summary>
	public enum Materials
	{
		[System.ComponentModel.Description("Material")]
		NotSelected,
		[System.ComponentModel.Description("Steel Grade 8.8")]
		Gr8_8,
		[System.ComponentModel.Description("Steel Grade 10.9")]
		Gr10_9,
		[System.ComponentModel.Description("Steel Grade 12.9")]
		Gr12_9,
	}
}
