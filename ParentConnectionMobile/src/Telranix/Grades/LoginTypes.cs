namespace Telranix.Grades
{
    /// <summary>
    /// Who signs in to a district url; read as a number from the district service's "logintype".
    /// </summary>
    public enum LoginTypes
    {
        Parent = 1
    }
}
