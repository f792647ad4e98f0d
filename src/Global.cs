/*
 * Declares an empty Global class with no members.
 */
using WPFDevelopers.Controls;


namespace Ask.App
{
    class Global
    {
    }
}
