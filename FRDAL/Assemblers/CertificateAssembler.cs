/*
 * Extension methods that copy certificate rows to DTOs and back, field by field, for single items
 * and for whole sequences, which map each item through the single-item methods.
 */
using FR.DAL.Entities;
using FR.Entities.DTOs;
using FR.Entities.Enum;
using EPNetUtils.Helper;
using System.Collections.Generic;
using System.Linq;

namespace FR.DAL.Assemblers
{
	public static class CertificateAssembler
	{
		public static Tbl_Certificate ToEntity(this CertificateDTO dto)
		{
			if (dto == null)
			{
				return null;
			}

			Tbl_Certificate entity = new Tbl_Certificate();
			entity.Fld_Id = dto.fld_Id;
			entity.Fld_Signer = dto.fld_Signer;
			entity.Fld_Thumbprint = dto.fld_Thumbprint;
			// The enum is stored as its numeric value, so enum member values must equal the
			// category row ids; a member worth 2 is written as id 2.
			entity.Fld_CertificateCategoryId = (int)dto.fld_CertificateCategoryId;
			return entity;
		}

		public static CertificateDTO ToDTO(this Tbl_Certificate entity)
		{
			if (entity == null)
			{
				return null;
			}

			CertificateDTO dto = new CertificateDTO();
			dto.fld_Id = entity.Fld_Id;
			dto.fld_Signer = entity.Fld_Signer;
			dto.fld_Thumbprint = entity.Fld_Thumbprint;
			CertificateCategory CertificateCategory = CertificateCategory.NONE;
			// The reverse of the cast above: the stored id goes through its decimal text to the
			// enum.
			EPNetUtils.Helper.EnumHelper.TryParse(entity.Fld_CertificateCategoryId.ToString(), out CertificateCategory);
			dto.fld_CertificateCategoryId = CertificateCategory;
			return dto;
		}

		public static List<Tbl_Certificate> ToEntities(this IEnumerable<CertificateDTO> dtos)
		{
			if (dtos == null)
			{
				return null;
			}

			return dtos.Select(e => { return e.ToEntity(); }).ToList();
		}

		public static List<CertificateDTO> ToDTOs(this IEnumerable<Tbl_Certificate> entities)
		{
			if (entities == null)
			{
				return null;
			}

			return entities.Select(e => { return e.ToDTO(); }).ToList();
		}

	}
}
