#pragma warning disable 1591

namespace FR.DAL.Entities
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.TableAttribute(Name="tbl_Certificate")]
	public partial class Tbl_Certificate : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _Fld_Id;
		
		private string _Fld_Signer;
		
		private string _Fld_Thumbprint;
		
		private int _Fld_CertificateCategoryId;
		
		private EntityRef<Tbl_CertificateCategory> _Tbl_CertificateCategory;
		
    #region Extensibility Method Definitions
    partial void OnLoaded();
    partial void OnValidate(System.Data.Linq.ChangeAction action);
    partial void OnCreated();
    partial void OnFld_IdChanging(int value);
    partial void OnFld_IdChanged();
    partial void OnFld_SignerChanging(string value);
    partial void OnFld_SignerChanged();
    partial void OnFld_ThumbprintChanging(string value);
    partial void OnFld_ThumbprintChanged();
    partial void OnFld_CertificateCategoryIdChanging(int value);
    partial void OnFld_CertificateCategoryIdChanged();
    #endregion
		
		public Tbl_Certificate()
		{
			this._Tbl_CertificateCategory = default(EntityRef<Tbl_CertificateCategory>);
			OnCreated();
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="fld_Id", Storage="_Fld_Id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int Fld_Id
		{
			get
			{
				return this._Fld_Id;
			}
			set
			{
				if ((this._Fld_Id != value))
				{
					this.OnFld_IdChanging(value);
					this.SendPropertyChanging();
					this._Fld_Id = value;
					this.SendPropertyChanged("Fld_Id");
					this.OnFld_IdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="fld_Signer", Storage="_Fld_Signer", DbType="NVarChar(100) NOT NULL", CanBeNull=false)]
		public string Fld_Signer
		{
			get
			{
				return this._Fld_Signer;
			}
			set
			{
				if ((this._Fld_Signer != value))
				{
					this.OnFld_SignerChanging(value);
					this.SendPropertyChanging();
					this._Fld_Signer = value;
					this.SendPropertyChanged("Fld_Signer");
					this.OnFld_SignerChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="fld_Thumbprint", Storage="_Fld_Thumbprint", DbType="NVarChar(40)")]
		public string Fld_Thumbprint
		{
			get
			{
				return this._Fld_Thumbprint;
			}
			set
			{
				if ((this._Fld_Thumbprint != value))
				{
					this.OnFld_ThumbprintChanging(value);
					this.SendPropertyChanging();
					this._Fld_Thumbprint = value;
					this.SendPropertyChanged("Fld_Thumbprint");
					this.OnFld_ThumbprintChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="fld_CertificateCategoryId", Storage="_Fld_CertificateCategoryId", DbType="Int NOT NULL")]
		public int Fld_CertificateCategoryId
		{
			get
			{
				return this._Fld_CertificateCategoryId;
			}
			set
			{
				if ((this._Fld_CertificateCategoryId != value))
				{
					this.OnFld_CertificateCategoryIdChanging(value);
					this.SendPropertyChanging();
					this._Fld_CertificateCategoryId = value;
					this.SendPropertyChanged("Fld_CertificateCategoryId");
					this.OnFld_CertificateCategoryIdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="FK_tbl_Certificate__tbl_CertificateCategory", Storage="_Tbl_CertificateCategory", ThisKey="Fld_CertificateCategoryId", OtherKey="Fld_Id", IsForeignKey=true)]
		public Tbl_CertificateCategory Tbl_CertificateCategory
		{
			get
			{
				return this._Tbl_CertificateCategory.Entity;
			}
			set
			{
				Tbl_CertificateCategory previousValue = this._Tbl_CertificateCategory.Entity;
				if (((previousValue != value) 
							|| (this._Tbl_CertificateCategory.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._Tbl_CertificateCategory.Entity = null;
						previousValue.Tbl_Certificate.Remove(this);
					}
					this._Tbl_CertificateCategory.Entity = value;
					if ((value != null))
					{
						value.Tbl_Certificate.Add(this);
						this._Fld_CertificateCategoryId = value.Fld_Id;
					}
					else
					{
						this._Fld_CertificateCategoryId = default(int);
					}
					this.SendPropertyChanged("Tbl_CertificateCategory");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
	
	[global::System.Data.Linq.Mapping.TableAttribute(Name="tbl_CertificateCategory")]
	public partial class Tbl_CertificateCategory : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _Fld_Id;
		
		private string _Fld_Name;
		
		private string _Fld_Description;
		
		private EntitySet<Tbl_Certificate> _Tbl_Certificate;
		
    #region Extensibility Method Definitions
    partial void OnLoaded();
    partial void OnValidate(System.Data.Linq.ChangeAction action);
    partial void OnCreated();
    partial void OnFld_IdChanging(int value);
    partial void OnFld_IdChanged();
    partial void OnFld_NameChanging(string value);
    partial void OnFld_NameChanged();
    partial void OnFld_DescriptionChanging(string value);
    partial void OnFld_DescriptionChanged();
    #endregion
		
		public Tbl_CertificateCategory()
		{
			this._Tbl_Certificate = new EntitySet<Tbl_Certificate>(new Action<Tbl_Certificate>(this.attach_Tbl_Certificate), new Action<Tbl_Certificate>(this.detach_Tbl_Certificate));
			OnCreated();
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="fld_Id", Storage="_Fld_Id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int Fld_Id
		{
			get
			{
				return this._Fld_Id;
			}
			set
			{
				if ((this._Fld_Id != value))
				{
					this.OnFld_IdChanging(value);
					this.SendPropertyChanging();
					this._Fld_Id = value;
					this.SendPropertyChanged("Fld_Id");
					this.OnFld_IdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="fld_Name", Storage="_Fld_Name", DbType="NVarChar(100) NOT NULL", CanBeNull=false)]
		public string Fld_Name
		{
			get
			{
				return this._Fld_Name;
			}
			set
			{
				if ((this._Fld_Name != value))
				{
					this.OnFld_NameChanging(value);
					this.SendPropertyChanging();
					this._Fld_Name = value;
					this.SendPropertyChanged("Fld_Name");
					this.OnFld_NameChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="fld_Description", Storage="_Fld_Description", DbType="NVarChar(200)")]
		public string Fld_Description
		{
			get
			{
				return this._Fld_Description;
			}
			set
			{
				if ((this._Fld_Description != value))
				{
					this.OnFld_DescriptionChanging(value);
					this.SendPropertyChanging();
					this._Fld_Description = value;
					this.SendPropertyChanged("Fld_Description");
					this.OnFld_DescriptionChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="FK_tbl_Certificate__tbl_CertificateCategory", Storage="_Tbl_Certificate", ThisKey="Fld_Id", OtherKey="Fld_CertificateCategoryId", DeleteRule="NO ACTION")]
		public EntitySet<Tbl_Certificate> Tbl_Certificate
		{
			get
			{
				return this._Tbl_Certificate;
			}
			set
			{
				this._Tbl_Certificate.Assign(value);
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		private void attach_Tbl_Certificate(Tbl_Certificate entity)
		{
			this.SendPropertyChanging();
			entity.Tbl_CertificateCategory = this;
		}
		
		private void detach_Tbl_Certificate(Tbl_Certificate entity)
		{
			this.SendPropertyChanging();
			entity.Tbl_CertificateCategory = null;
		}
	}
}
#pragma warning restore 1591
