/*
 * Five icon colour values with implicit ordinals zero to four.
 */
namespace AndroidPrimeDeploy.DataModels
{
    public enum Iconcolor
	{
		Black,
		Green,
		Orange,
		Red,
		Gray
	}
}
