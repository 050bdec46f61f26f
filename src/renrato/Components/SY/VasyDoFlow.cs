using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;

namespace renrato.Components.SY
{
	/// <summary>
	/// After a document is saved: starts its approval flow (an asyalert row at the flow's first step), or ends it when
	/// the document is deleted. A function with no flow is left alone.
	/// </summary>
	public class VasyDoFlow
	{
		private string mFuncno,mDBStr,mKeyField,mKeyValue,mKind,mEditmode;

		public VasyDoFlow(string funcno,string DBStr,string table,string keyField,string keyValue,string kind,string editmode)
		{
			mFuncno=funcno;
			mDBStr=DBStr;
			mKeyField=keyField;
			mKeyValue=keyValue;
			mKind=kind;
			mEditmode=editmode;
		}

		public void DoWithFlow()
		{
			System.Data.SqlClient.SqlCommand cmd=SqlHelper.GetTranCommand1(mDBStr);
			string step=new VasyAlert().GetNextFlow(cmd,mFuncno,mKind);
			if (step!="")
			{
				cmd.Parameters.AddWithValue("@funcno",mFuncno);
				cmd.Parameters.AddWithValue("@refno",mKeyValue);
				cmd.CommandText="delete asyalert where funcno=@funcno and refno=@refno";
				cmd.ExecuteNonQuery();
				if (mEditmode!="3")
				{
					cmd.Parameters.AddWithValue("@reffld",mKeyField);
					cmd.Parameters.AddWithValue("@dotype",step);
					cmd.Parameters.AddWithValue("@remark",ERPConfig.GetString("addno"));
					cmd.CommandText="insert asyalert(refno,funcno,reffld,dotype,remark) values(@refno,@funcno,@reffld,@dotype,@remark)";
					cmd.ExecuteNonQuery();
				}
			}
			SqlHelper.SqlCommit(cmd);
		}
	}
}
