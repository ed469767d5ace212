// Stand-in for the DevExpress assemblies, which no registry here serves: the site's files name
// these namespaces in using directives but use none of their types, so they are declared empty.
namespace DevExpress.Utils { }
namespace DevExpress.XtraPrinting { }
namespace DevExpress.Web { }
namespace DevExpress.Web.Internal { }
namespace DevExpress.Web.Data { }
namespace DevExpress.Data { }
namespace DevExpress.XtraReports.UI { }
namespace DevExpress.XtraCharts { }
