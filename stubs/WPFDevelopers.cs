// Stand-in for the WPFDevelopers package, which is not served here: Global.cs and MsgHelper.cs name
// its namespace in a using line but use none of its members, so the namespace alone is declared.
namespace WPFDevelopers.Controls
{
}
