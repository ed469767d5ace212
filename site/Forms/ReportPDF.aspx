<%@ Page Language="C#" Inherits="Forms_ReportPDF" %>
