/*
 * Holds three public doubles, density, drScale and time, with no logic.
 */
namespace USModels
{
public class FrontEndMaskcode 
{
	public double density;
	public double drScale;
	public double time;
}
}
