<%@ Page Language="C#" CodeFile="ExcelTable.aspx.cs" Inherits="Includes_ExcelTable" %>
