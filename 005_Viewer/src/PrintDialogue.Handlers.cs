using System;
using System.Windows.Forms;
using ceTe.BelleTor.Viewer;


	/// <summary>The print dialog's construction; its handlers are placeholders until printing is done.</summary>
	internal partial class PrintDialog
	{
		internal PrintDialog(PdfViewer viewer)
		{
			this.viewerCanvas = viewer.Canvas;
			this.printDocument = new System.Drawing.Printing.PrintDocument();
			this.InitializeComponent();
		}

		private void j(object sender, EventArgs e) { }
		private void n(object sender, EventArgs e) { }
		private void h(object sender, EventArgs e) { }
		private void ab(object sender, EventArgs e) { }
		private void y(object sender, EventArgs e) { }
		private void i(object sender, EventArgs e) { }
		private void k(object sender, EventArgs e) { }
		private void u(object sender, EventArgs e) { }
		private void v(object sender, EventArgs e) { }
		private void x(object sender, EventArgs e) { }
		private void w(object sender, EventArgs e) { }
		private void a(object sender, EventArgs e) { }
		private void ac(object sender, EventArgs e) { }
		private void m(object sender, EventArgs e) { }
		private void o(object sender, EventArgs e) { }
		private void l(object sender, EventArgs e) { }
		private void p(object sender, EventArgs e) { }
		private void q(object sender, EventArgs e) { }
		private void r(object sender, EventArgs e) { }
		private void t(object sender, EventArgs e) { }
		private void g(object sender, EventArgs e) { }
		private void e(object sender, EventArgs e) { }
		private void f(object sender, EventArgs e) { }
		private void d(object sender, EventArgs e) { }
		private void c(object sender, EventArgs e) { }
		private void b(object sender, EventArgs e) { }
		private void z(object sender, EventArgs e) { }
		private void aa(object sender, EventArgs e) { }
		private void a(object sender, KeyPressEventArgs e) { }
		private void a(bool reverse) { }
		private void b(bool reverse) { }
	}
