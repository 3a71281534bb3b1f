/*
 * Carries the new IEditTagState from LoadTagsAction to StateChanged handlers; the state is fixed
 * at construction.
 */
namespace Hammock.TransferTool.ViewModel
{
	using Hammock.TransferTool.ViewModel.States;
	using System;

	/// <summary>
	/// タグ読み込み状態の変更を通知するイベント引数です。
	/// </summary>
	public class TagLoadingStateChangedEventArgs : EventArgs
	{
		/// <summary>
		/// 変更後の状態
		/// </summary>
		public IEditTagState State { get; private set; }

		public TagLoadingStateChangedEventArgs(IEditTagState state)
		{
			this.State = state;
		}
	}
}
