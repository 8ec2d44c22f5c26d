/*
 * Journal period choices named with Russian words; Свой is 0, the default.
 */
namespace PrideTo.IPRecord.Main.ViewModels
{
    public enum EJournalPeriod
    {
        Свой,
        Сегодня,
        Вчера,
        Неделя,
        Месяц
    }
}
