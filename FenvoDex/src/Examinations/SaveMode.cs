namespace FenvoDex.Examinations
{
    /// <summary>
    /// Where examination parameters are saved; the number (cast to int) is the save-mode key
    /// under each probe in customexamination.json. Only user and vessel modes save.
    /// </summary>
    public enum SaveMode
    {
        EXAM_TYPE_USERS = 0,
        EXAM_TYPE_FACTORY = 1,
        EXAM_TYPE_MAN = 2,
        EXAM_TYPE_ANIMAL = 3,
        EXAM_TYPE_VesselMode = 4
    }
}
