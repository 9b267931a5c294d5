#nullable disable

namespace TALVITIA.Models
{
    // Reached only through navigation properties of the other models; no member is read.
    public partial class SalesStage
    {
    }

    public partial class SalesOrder
    {
    }

    public partial class UserRe
    {
    }

    public partial class UserRole
    {
    }
}
